// Stand-in for UnityEngine's Mesh: keeps every vertex array and per-submesh index buffer (with its topology) it
// is given, checks indices against the vertex count as Unity does, and computes bounds and normals.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object
    {
        private sealed class SubMesh
        {
            public int[] Indices = Array.Empty<int>();
            public MeshTopology Topology = MeshTopology.Triangles;
        }

        private Vector3[] m_vertices = Array.Empty<Vector3>();
        private Vector3[] m_normals = Array.Empty<Vector3>();
        private Vector4[] m_tangents = Array.Empty<Vector4>();
        private Color[] m_colors = Array.Empty<Color>();
        private Color32[] m_colors32;
        private Vector2[] m_uv = Array.Empty<Vector2>();
        private List<SubMesh> m_subMeshes = new List<SubMesh> { new SubMesh() };
        private bool m_dynamic;

        public Mesh()
        {
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Bounds bounds { get; set; }

        public bool isReadable => true;

        public int vertexCount => m_vertices.Length;

        public int subMeshCount
        {
            get => m_subMeshes.Count;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                while (m_subMeshes.Count < value)
                {
                    m_subMeshes.Add(new SubMesh());
                }

                if (m_subMeshes.Count > value)
                {
                    m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
                }
            }
        }

        // ---- vertex data ----

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => SetVertexArray(value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone());
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_normals.Clone();
            set => m_normals = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])m_tangents.Clone();
            set => m_tangents = value == null ? Array.Empty<Vector4>() : (Vector4[])value.Clone();
        }

        public Color[] colors
        {
            get
            {
                if (m_colors32 == null)
                {
                    return (Color[])m_colors.Clone();
                }

                var result = new Color[m_colors32.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_colors32[i];
                }

                return result;
            }
            set
            {
                m_colors = value == null ? Array.Empty<Color>() : (Color[])value.Clone();
                m_colors32 = null;
            }
        }

        public Color32[] colors32
        {
            get
            {
                if (m_colors32 != null)
                {
                    return (Color32[])m_colors32.Clone();
                }

                var result = new Color32[m_colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_colors[i];
                }

                return result;
            }
            set
            {
                m_colors32 = value == null ? null : (Color32[])value.Clone();
                m_colors = Array.Empty<Color>();
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_uv.Clone();
            set => m_uv = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone();
        }

        /// <summary>The indices of every triangle submesh, one after the other.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (SubMesh subMesh in m_subMeshes)
                {
                    if (subMesh.Topology == MeshTopology.Triangles)
                    {
                        all.AddRange(subMesh.Indices);
                    }
                }

                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndicesInternal(value ?? Array.Empty<int>(), MeshTopology.Triangles, 0, true);
            }
        }

        private void SetVertexArray(Vector3[] value)
        {
            int highest = -1;
            foreach (SubMesh subMesh in m_subMeshes)
            {
                foreach (int index in subMesh.Indices)
                {
                    highest = Math.Max(highest, index);
                }
            }

            if (highest >= value.Length)
            {
                Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                return;
            }

            m_vertices = value;
        }

        public void SetVertices(List<Vector3> inVertices) => SetVertexArray(inVertices?.ToArray() ?? Array.Empty<Vector3>());

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;

        public void SetNormals(List<Vector3> inNormals) => m_normals = inNormals?.ToArray() ?? Array.Empty<Vector3>();

        public void SetNormals(Vector3[] inNormals) => normals = inNormals;

        public void SetTangents(List<Vector4> inTangents) => m_tangents = inTangents?.ToArray() ?? Array.Empty<Vector4>();

        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;

        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();

        public void SetColors(Color[] inColors) => colors = inColors;

        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();

        public void SetColors(Color32[] inColors) => colors32 = inColors;

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), "Only UV channel 0 is kept by this stand-in.");
            }

            uv = uvs?.ToArray();
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(m_vertices);
        }

        public void GetNormals(List<Vector3> normals)
        {
            normals.Clear();
            normals.AddRange(m_normals);
        }

        public void GetTangents(List<Vector4> tangents)
        {
            tangents.Clear();
            tangents.AddRange(m_tangents);
        }

        public void GetColors(List<Color> colors)
        {
            colors.Clear();
            colors.AddRange(this.colors);
        }

        public void GetColors(List<Color32> colors)
        {
            colors.Clear();
            colors.AddRange(colors32);
        }

        public void GetUVs(int channel, List<Vector2> uvs)
        {
            uvs.Clear();
            if (channel == 0)
            {
                uvs.AddRange(m_uv);
            }
        }

        // ---- indices ----

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles?.ToArray() ?? Array.Empty<int>(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles ?? Array.Empty<int>(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true,
            int baseVertex = 0)
        {
            SetIndices(indices?.ToArray() ?? Array.Empty<int>(), topology, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true,
            int baseVertex = 0)
        {
            int[] shifted = (int[])(indices ?? Array.Empty<int>()).Clone();
            if (baseVertex != 0)
            {
                for (int i = 0; i < shifted.Length; i++)
                {
                    shifted[i] += baseVertex;
                }
            }

            SetIndicesInternal(shifted, topology, submesh, calculateBounds);
        }

        private void SetIndicesInternal(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }

            int perPrimitive = topology switch
            {
                MeshTopology.Triangles => 3,
                MeshTopology.Quads => 4,
                MeshTopology.Lines => 2,
                _ => 1
            };
            if (indices.Length % perPrimitive != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " +
                               perPrimitive + ".");
                return;
            }

            foreach (int index in indices)
            {
                if (index < 0 || index >= m_vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " +
                                   indices.Length + ", VertexCount: " + m_vertices.Length);
                    return;
                }
            }

            m_subMeshes[submesh] = new SubMesh { Indices = indices, Topology = topology };
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public int[] GetIndices(int submesh) => (int[])CheckedSubMesh(submesh).Indices.Clone();

        public void GetIndices(List<int> indices, int submesh)
        {
            indices.Clear();
            indices.AddRange(CheckedSubMesh(submesh).Indices);
        }

        public int[] GetTriangles(int submesh)
        {
            SubMesh subMesh = CheckedSubMesh(submesh);
            return subMesh.Topology == MeshTopology.Triangles ? (int[])subMesh.Indices.Clone() : Array.Empty<int>();
        }

        public uint GetIndexCount(int submesh) => (uint)CheckedSubMesh(submesh).Indices.Length;

        public MeshTopology GetTopology(int submesh) => CheckedSubMesh(submesh).Topology;

        private SubMesh CheckedSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            }

            return m_subMeshes[submesh];
        }

        // ---- whole mesh ----

        /// <summary>Removes all vertex data and indices (one empty submesh stays).</summary>
        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_vertices = Array.Empty<Vector3>();
            m_normals = Array.Empty<Vector3>();
            m_tangents = Array.Empty<Vector4>();
            m_colors = Array.Empty<Color>();
            m_colors32 = null;
            m_uv = Array.Empty<Vector2>();
            m_subMeshes = new List<SubMesh> { new SubMesh() };
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void MarkDynamic() => m_dynamic = true;

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }

            Vector3 min = m_vertices[0];
            Vector3 max = m_vertices[0];
            foreach (Vector3 vertex in m_vertices)
            {
                min = Vector3.Min(min, vertex);
                max = Vector3.Max(max, vertex);
            }

            var result = new Bounds();
            result.SetMinMax(min, max);
            bounds = result;
        }

        /// <summary>Area-weighted vertex normals from the triangle submeshes.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[m_vertices.Length];
            foreach (SubMesh subMesh in m_subMeshes)
            {
                if (subMesh.Topology != MeshTopology.Triangles)
                {
                    continue;
                }

                for (int i = 0; i + 2 < subMesh.Indices.Length; i += 3)
                {
                    int a = subMesh.Indices[i];
                    int b = subMesh.Indices[i + 1];
                    int c = subMesh.Indices[i + 2];
                    Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                    result[a] += face;
                    result[b] += face;
                    result[c] += face;
                }
            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }

            m_normals = result;
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        internal bool IsDynamic => m_dynamic;

        internal override Object EngineCloneAsset()
        {
            var clone = (Mesh)base.EngineCloneAsset();
            clone.m_subMeshes = new List<SubMesh>(m_subMeshes);
            return clone;
        }
    }
}
