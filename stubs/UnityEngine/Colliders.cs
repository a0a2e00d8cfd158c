// Stand-in for UnityEngine's colliders: BoxCollider (an oriented box), SphereCollider, CapsuleCollider,
// MeshCollider (the box of its mesh's bounds) and TerrainCollider (a height function over a world xz area).
// A collider takes part in queries while it is enabled and its GameObject is active in the hierarchy.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the collider; empty when disabled or inactive.</summary>
        public Bounds bounds
        {
            get
            {
                if (!EngineIsLive)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }

                return EngineComputeBounds();
            }
        }

        internal bool EngineIsLive => !m_Destroyed && m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy;

        internal virtual Bounds EngineComputeBounds()
        {
            return EngineTryGetShape(out PhysicsShape shape) ? shape.Bounds() : new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>The shape at the transform's pose.</summary>
        internal bool EngineTryGetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            return EngineTryGetShape(t.position, t.rotation, t.lossyScale, out shape);
        }

        /// <summary>The shape at a given pose (with the transform's scale), as ComputePenetration uses it.</summary>
        internal virtual bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            shape = default;
            return false;
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            shape = PhysicsShape.Box(position + rotation * Vector3.Scale(center, scale), rotation,
                Abs(Vector3.Scale(size, scale)) * 0.5f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        internal override bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            Vector3 c = position + rotation * Vector3.Scale(center, scale);
            shape = PhysicsShape.Capsule(c, c, Math.Abs(radius) * MaxAbs(scale));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        /// <summary>0 = along X, 1 = along Y, 2 = along Z.</summary>
        public int direction { get; set; } = 1;

        internal override bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            Vector3 s = Abs(scale);
            Vector3 axis;
            float axisScale;
            float radiusScale;
            switch (direction)
            {
                case 0:
                    axis = Vector3.right;
                    axisScale = s.x;
                    radiusScale = Math.Max(s.y, s.z);
                    break;
                case 2:
                    axis = Vector3.forward;
                    axisScale = s.z;
                    radiusScale = Math.Max(s.x, s.y);
                    break;
                default:
                    axis = Vector3.up;
                    axisScale = s.y;
                    radiusScale = Math.Max(s.x, s.z);
                    break;
            }

            float r = Math.Abs(radius) * radiusScale;
            float halfHeight = Math.Max(Math.Abs(height) * axisScale * 0.5f, r);
            Vector3 c = position + rotation * Vector3.Scale(center, scale);
            Vector3 offset = rotation * axis * (halfHeight - r);
            shape = PhysicsShape.Capsule(c - offset, c + offset, r);
            return true;
        }
    }

    /// <summary>Stands in as the oriented box of its mesh's bounds (convex or not).</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// convex is stored but never changes the shape here; in Unity it switches collision from
        /// the mesh triangles to their convex hull.
        /// </summary>
        public bool convex { get; set; }

        internal override bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            if (sharedMesh is null)
            {
                shape = default;
                return false;
            }

            Bounds local = sharedMesh.bounds;
            shape = PhysicsShape.Box(position + rotation * Vector3.Scale(local.center, scale), rotation,
                Abs(Vector3.Scale(local.extents, scale)));
            return true;
        }
    }

    /// <summary>
    /// Terrain: <see cref="heightAt"/> gives the world height at world (x, z) over the world xz rectangle
    /// <see cref="area"/> (Rect x = world x, Rect y = world z). Its pose does not matter.
    /// </summary>
    public class TerrainCollider : Collider
    {
        /// <summary>
        /// This stub describes terrain by this function and area instead of the heightmap in
        /// terrainData that Unity's TerrainCollider uses, and Unity has no such property.
        /// </summary>
        public Func<float, float, float> heightAt { get; set; }

        public Rect area { get; set; }

        internal bool TryHeight(float x, float z, out float height)
        {
            Rect r = area;
            if (heightAt == null || x < r.xMin || x > r.xMax || z < r.yMin || z > r.yMax)
            {
                height = 0f;
                return false;
            }

            height = heightAt(x, z);
            return true;
        }

        internal Vector3 NormalAt(float x, float z)
        {
            const float e = 0.05f;
            float dx = (heightAt(x + e, z) - heightAt(x - e, z)) / (2f * e);
            float dz = (heightAt(x, z + e) - heightAt(x, z - e)) / (2f * e);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        internal override bool EngineTryGetShape(Vector3 position, Quaternion rotation, Vector3 scale, out PhysicsShape shape)
        {
            shape = PhysicsShape.Terrain(this);
            return heightAt != null;
        }

        internal override Bounds EngineComputeBounds()
        {
            Rect r = area;
            if (heightAt == null)
            {
                return new Bounds(new Vector3(r.center.x, 0f, r.center.y), Vector3.zero);
            }

            // Unity takes the height range from the terrain data, but this stub samples heightAt
            // on a 17 by 17 grid (steps 16, so the spacing is width / 16). A peak or pit lying
            // between sample points therefore falls outside the returned bounds.
            const int steps = 16;
            float minY = float.PositiveInfinity;
            float maxY = float.NegativeInfinity;
            for (int i = 0; i <= steps; i++)
            {
                for (int j = 0; j <= steps; j++)
                {
                    float h = heightAt(r.xMin + r.width * i / steps, r.yMin + r.height * j / steps);
                    minY = Math.Min(minY, h);
                    maxY = Math.Max(maxY, h);
                }
            }

            var result = new Bounds();
            result.SetMinMax(new Vector3(r.xMin, minY, r.yMin), new Vector3(r.xMax, maxY, r.yMax));
            return result;
        }
    }
}
