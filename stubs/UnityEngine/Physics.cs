// Stand-in for UnityEngine's Physics queries (Raycast, SphereCast, CheckSphere, OverlapSphere,
// ComputePenetration), RaycastHit, LayerMask (a fixed layer table) and QueryTriggerInteraction. Queries test
// the live colliders' shapes directly against their transforms, so SyncTransforms has nothing to do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>
    /// RaycastHit here carries only collider, point, normal and distance. Unity's struct also
    /// exposes transform, rigidbody, barycentric and texture coordinates, triangle index and more,
    /// and none of these exist in this stub.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider => m_Collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }
    }

    /// <summary>
    /// This LayerMask has only the two static lookups over a fixed table. Unity's struct also holds
    /// a value and converts implicitly to and from int, and its layer names come from the project's
    /// settings rather than from a built-in list.
    /// </summary>
    public struct LayerMask
    {
        // Unity's built-in layers, then the game's.
        private static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "character", "piece", "terrain", "item", "", "", "static_solid",
            "piece_nonsolid", "", "", "", "", "", "effect", "",
            "", "", "", "", "", "", "", ""
        };

        /// <summary>The layer's number, or -1 for a name not in the table.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }

            return Array.IndexOf(s_names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }

            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        internal static readonly List<Collider> s_colliders = new List<Collider>();

        /// <summary>Whether queries with QueryTriggerInteraction.UseGlobal hit triggers (Unity's default: true).</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Nothing to do: every query reads the colliders' transforms as they are.</summary>
        public static void SyncTransforms()
        {
        }

        internal static Collider[] LiveColliders()
        {
            s_colliders.RemoveAll(c => c.m_Destroyed);
            return s_colliders.ToArray();
        }

        private static IEnumerable<KeyValuePair<Collider, PhysicsShape>> Candidates(int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide ||
                               (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider collider in LiveColliders())
            {
                if (!collider.EngineIsLive || (layerMask & (1 << collider.gameObject.layer)) == 0 ||
                    (collider.isTrigger && !hitTriggers))
                {
                    continue;
                }

                if (collider.EngineTryGetShape(out PhysicsShape shape))
                {
                    yield return new KeyValuePair<Collider, PhysicsShape>(collider, shape);
                }
            }
        }

        // ---- ray and sphere casts ----

        private static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f || float.IsNaN(maxDistance))
            {
                return hits;
            }

            Vector3 unit = direction.normalized;
            foreach (KeyValuePair<Collider, PhysicsShape> candidate in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Geometry.Cast(candidate.Value, origin, unit, radius, maxDistance, out float distance,
                        out Vector3 point, out Vector3 normal))
                {
                    hits.Add(new RaycastHit(candidate.Key, point, normal, distance));
                }
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool CastClosest(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = found[i];
            }

            return count;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastClosest(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Fills results with up to results.Length hits (nearest first here; Unity promises no order).</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastClosest(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // ---- overlaps ----

        private static List<Collider> OverlapSphereList(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction, bool firstOnly)
        {
            var found = new List<Collider>();
            foreach (KeyValuePair<Collider, PhysicsShape> candidate in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Geometry.OverlapsSphere(candidate.Value, position, radius))
                {
                    found.Add(candidate.Key);
                    if (firstOnly)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphereList(position, radius, layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphereList(position, radius, layerMask, queryTriggerInteraction, false), results);
        }

        /// <summary>
        /// The shortest direction and distance that moves colliderA, placed at positionA/rotationA, out of
        /// colliderB at positionB/rotationB (each keeps its transform's scale). False when they do not overlap.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (Object.IsNullOrDestroyed(colliderA) || Object.IsNullOrDestroyed(colliderB) ||
                colliderA.gameObject is null || colliderB.gameObject is null)
            {
                return false;
            }

            if (!colliderA.EngineTryGetShape(positionA, rotationA, colliderA.transform.lossyScale, out PhysicsShape a) ||
                !colliderB.EngineTryGetShape(positionB, rotationB, colliderB.transform.lossyScale, out PhysicsShape b))
            {
                return false;
            }

            return Geometry.Penetration(a, b, out direction, out distance);
        }
    }
}
