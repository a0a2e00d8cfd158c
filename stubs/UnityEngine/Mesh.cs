// Stand-in for UnityEngine's Mesh: keeps the vertices, colours and per-submesh index buffers (with their topology)
// it is given, checks indices against the vertex count as Unity does, and computes bounds.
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
        private Color[] m_colors = Array.Empty<Color>();
        private Color32[] m_colors32;
        private List<SubMesh> m_subMeshes = new List<SubMesh> { new SubMesh() };

        public Mesh()
        {
        }

        /// <summary>
        /// The format is only stored: nothing here checks vertex count or index values against a
        /// 16-bit format, while Unity refuses more than 65535 vertices under UInt16.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Bounds bounds { get; set; }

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
                // Neither this setter nor the colors32 one checks the length, so any array is
                // kept; Unity logs an error and rejects colours whose count differs from
                // vertexCount.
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

        /// <summary>
        /// The normals are discarded, so no later call here can return them; Unity stores them on
        /// the mesh.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals)
        {
        }

        /// <summary>
        /// The tangents are discarded here, while Unity stores them on the mesh.
        /// </summary>
        public void SetTangents(List<Vector4> inTangents)
        {
        }

        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();

        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();

        // ---- indices ----

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles?.ToArray() ?? Array.Empty<int>(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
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
        public void Clear()
        {
            m_vertices = Array.Empty<Vector3>();
            m_colors = Array.Empty<Color>();
            m_colors32 = null;
            m_subMeshes = new List<SubMesh> { new SubMesh() };
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void MarkDynamic()
        {
        }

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

        internal override Object EngineCloneAsset()
        {
            var clone = (Mesh)base.EngineCloneAsset();
            clone.m_subMeshes = new List<SubMesh>(m_subMeshes);
            return clone;
        }
    }
}
