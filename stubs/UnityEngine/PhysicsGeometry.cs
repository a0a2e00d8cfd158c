// Stand-in for the geometry inside Unity's physics engine: world shapes of the colliders (oriented boxes, capsules
// with spheres as capsules of zero length, heightfield terrain) and the ray/sphere casts, overlaps and
// penetration depths the Physics queries are built from.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal enum ShapeKind
    {
        Box,
        Capsule,
        Terrain
    }

    /// <summary>A collider's shape in world space.</summary>
    internal struct PhysicsShape
    {
        public ShapeKind Kind;

        // Box: centre, rotation, half extents (world units).
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Half;

        // Capsule: segment A-B swept by Radius (a sphere when A == B).
        public Vector3 A;
        public Vector3 B;
        public float Radius;

        public TerrainCollider TerrainSource;

        public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            return new PhysicsShape { Kind = ShapeKind.Box, Center = center, Rotation = rotation, Half = half };
        }

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            return new PhysicsShape { Kind = ShapeKind.Capsule, A = a, B = b, Radius = radius, Rotation = Quaternion.identity };
        }

        public static PhysicsShape Terrain(TerrainCollider terrain)
        {
            return new PhysicsShape { Kind = ShapeKind.Terrain, TerrainSource = terrain, Rotation = Quaternion.identity };
        }

        public Vector3 AxisX => Rotation * Vector3.right;

        public Vector3 AxisY => Rotation * Vector3.up;

        public Vector3 AxisZ => Rotation * Vector3.forward;

        public Bounds Bounds()
        {
            var result = new Bounds();
            switch (Kind)
            {
                case ShapeKind.Box:
                    Vector3 extents = Collider.Abs(AxisX) * Half.x + Collider.Abs(AxisY) * Half.y + Collider.Abs(AxisZ) * Half.z;
                    return new Bounds(Center, extents * 2f);
                case ShapeKind.Capsule:
                    Vector3 r = new Vector3(Radius, Radius, Radius);
                    result.SetMinMax(Vector3.Min(A, B) - r, Vector3.Max(A, B) + r);
                    return result;
                default:
                    return TerrainSource.EngineComputeBounds();
            }
        }

        /// <summary>The nearest point of the box, or of the capsule's segment (its "core").</summary>
        public Vector3 CoreClosest(Vector3 p)
        {
            return Kind == ShapeKind.Box ? ClosestOnBox(p) : Geometry.ClosestOnSegment(p, A, B);
        }

        public Vector3 ClosestOnBox(Vector3 p)
        {
            Vector3 d = p - Center;
            Vector3 ax = AxisX;
            Vector3 ay = AxisY;
            Vector3 az = AxisZ;
            float x = Math.Clamp(Vector3.Dot(d, ax), -Half.x, Half.x);
            float y = Math.Clamp(Vector3.Dot(d, ay), -Half.y, Half.y);
            float z = Math.Clamp(Vector3.Dot(d, az), -Half.z, Half.z);
            return Center + ax * x + ay * y + az * z;
        }

        /// <summary>Distance from p to a box or capsule (0 inside).</summary>
        public float Distance(Vector3 p)
        {
            if (Kind == ShapeKind.Capsule)
            {
                return Math.Max(0f, (p - Geometry.ClosestOnSegment(p, A, B)).magnitude - Radius);
            }

            return (p - ClosestOnBox(p)).magnitude;
        }

        public void Project(Vector3 axis, out float min, out float max)
        {
            if (Kind == ShapeKind.Box)
            {
                float c = Vector3.Dot(Center, axis);
                float e = Half.x * Math.Abs(Vector3.Dot(AxisX, axis)) + Half.y * Math.Abs(Vector3.Dot(AxisY, axis)) +
                          Half.z * Math.Abs(Vector3.Dot(AxisZ, axis));
                min = c - e;
                max = c + e;
                return;
            }

            float a = Vector3.Dot(A, axis);
            float b = Vector3.Dot(B, axis);
            min = Math.Min(a, b) - Radius;
            max = Math.Max(a, b) + Radius;
        }
    }

    internal static class Geometry
    {
        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            if (lengthSq < 1e-12f)
            {
                return a;
            }

            float t = Math.Clamp(Vector3.Dot(p - a, ab) / lengthSq, 0f, 1f);
            return a + ab * t;
        }

        /// <summary>Closest points of segments p1-q1 and p2-q2.</summary>
        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = d1.sqrMagnitude;
            float e = d2.sqrMagnitude;
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps)
            {
                c1 = p1;
                c2 = p2;
                return;
            }

            if (a <= eps)
            {
                s = 0f;
                t = Math.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps)
                {
                    t = 0f;
                    s = Math.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > eps ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Math.Clamp(-c / a, 0f, 1f);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Math.Clamp((b - c) / a, 0f, 1f);
                    }
                }
            }

            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>Entry distance of a ray (unit direction) into a sphere; false when the origin is inside.</summary>
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = m.sqrMagnitude - r * r;
            if (cc <= 0f || b > 0f)
            {
                return false;
            }

            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }

            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        /// <summary>Entry distance of a ray into a capsule (origin outside it).</summary>
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            float best = float.PositiveInfinity;
            Vector3 ba = b - a;
            float baba = ba.sqrMagnitude;
            if (baba > 1e-12f)
            {
                Vector3 oa = o - a;
                float bard = Vector3.Dot(ba, d);
                float baoa = Vector3.Dot(ba, oa);
                float rdoa = Vector3.Dot(d, oa);
                float oaoa = oa.sqrMagnitude;
                float k2 = baba - bard * bard;
                float k1 = baba * rdoa - baoa * bard;
                float k0 = baba * oaoa - baoa * baoa - r * r * baba;
                if (k2 > 1e-9f * baba)
                {
                    float h = k1 * k1 - k2 * k0;
                    if (h >= 0f)
                    {
                        float tc = (-k1 - (float)Math.Sqrt(h)) / k2;
                        float y = baoa + tc * bard;
                        if (tc >= 0f && y > 0f && y < baba)
                        {
                            best = tc;
                        }
                    }
                }

                if (RaySphere(o, d, b, r, out float tb) && tb < best)
                {
                    best = tb;
                }
            }

            if (RaySphere(o, d, a, r, out float ta) && ta < best)
            {
                best = ta;
            }

            t = best;
            return !float.IsPositiveInfinity(best);
        }

        /// <summary>Entry distance and face normal of a ray into an oriented box; false when the origin is inside.</summary>
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 center, Quaternion rotation, Vector3 half, out float t,
            out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Quaternion inverse = Quaternion.Inverse(rotation);
            Vector3 lo = inverse * (o - center);
            Vector3 ld = inverse * d;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float origin = lo[i];
                float dir = ld[i];
                float h = half[i];
                if (Math.Abs(dir) < 1e-12f)
                {
                    if (origin < -h || origin > h)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (-h - origin) / dir;
                float t2 = (h - origin) / dir;
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }

                if (t1 > tMin)
                {
                    tMin = t1;
                    enterAxis = i;
                    enterSign = sign;
                }

                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }

            if (enterAxis < 0 || tMin < 0f || tMax < 0f)
            {
                return false;
            }

            var local = Vector3.zero;
            local[enterAxis] = enterSign;
            normal = rotation * local;
            t = tMin;
            return true;
        }

        /// <summary>
        /// Sweeps a sphere of the given radius (0 = a ray) along a unit direction against the shape. A shape the
        /// sweep starts inside of (or touching) is not hit, as in Unity.
        /// </summary>
        public static bool Cast(in PhysicsShape shape, Vector3 o, Vector3 d, float radius, float maxDistance,
            out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            if (shape.Kind == ShapeKind.Terrain)
            {
                return TerrainCast(shape.TerrainSource, o, d, radius, maxDistance, out distance, out point, out normal);
            }

            if (shape.Distance(o) <= radius)
            {
                return false;
            }

            float t;
            if (shape.Kind == ShapeKind.Capsule)
            {
                if (!RayCapsule(o, d, shape.A, shape.B, shape.Radius + radius, out t))
                {
                    return false;
                }
            }
            else if (radius <= 0f)
            {
                if (!RayBox(o, d, shape.Center, shape.Rotation, shape.Half, out t, out normal))
                {
                    return false;
                }
            }
            else if (!RayRoundedBox(shape, o, d, radius, out t))
            {
                return false;
            }

            if (t > maxDistance)
            {
                return false;
            }

            Vector3 p = o + d * t;
            distance = t;
            if (shape.Kind == ShapeKind.Box && radius <= 0f)
            {
                point = p;
                return true;
            }

            Vector3 core = shape.CoreClosest(p);
            Vector3 outward = p - core;
            normal = outward.sqrMagnitude > 1e-12f ? outward.normalized : -d;
            point = shape.Kind == ShapeKind.Capsule ? core + normal * shape.Radius : core;
            return true;
        }

        /// <summary>A ray against a box grown by radius with rounded edges: three slabs and twelve edge capsules.</summary>
        private static bool RayRoundedBox(in PhysicsShape box, Vector3 o, Vector3 d, float radius, out float t)
        {
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 grown = box.Half;
                grown[i] += radius;
                if (RayBox(o, d, box.Center, box.Rotation, grown, out float tb, out _) && tb < best)
                {
                    best = tb;
                }
            }

            Vector3[] axes = { box.AxisX, box.AxisY, box.AxisZ };
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                int k = (i + 2) % 3;
                for (int sj = -1; sj <= 1; sj += 2)
                {
                    for (int sk = -1; sk <= 1; sk += 2)
                    {
                        Vector3 mid = box.Center + axes[j] * (box.Half[j] * sj) + axes[k] * (box.Half[k] * sk);
                        Vector3 along = axes[i] * box.Half[i];
                        if (RayCapsule(o, d, mid - along, mid + along, radius, out float tc) && tc < best)
                        {
                            best = tc;
                        }
                    }
                }
            }

            t = best;
            return !float.IsPositiveInfinity(best);
        }

        // ---- terrain ----

        /// <summary>
        /// How far a sphere (radius 0 = a point) reaches below the terrain surface, measured vertically over
        /// samples of its footprint; negative when above; NegativeInfinity off the terrain. deepest = that sample.
        /// </summary>
        public static float TerrainDepth(TerrainCollider terrain, Vector3 c, float radius, out Vector3 deepest)
        {
            deepest = c;
            float best = float.NegativeInfinity;
            if (radius <= 0f)
            {
                if (terrain.TryHeight(c.x, c.z, out float h))
                {
                    best = h - c.y;
                    deepest = new Vector3(c.x, h, c.z);
                }

                return best;
            }

            const int n = 4;
            for (int i = -n; i <= n; i++)
            {
                for (int j = -n; j <= n; j++)
                {
                    float u = (float)i / n;
                    float v = (float)j / n;
                    float rr = u * u + v * v;
                    if (rr > 1f)
                    {
                        continue;
                    }

                    float x = c.x + u * radius;
                    float z = c.z + v * radius;
                    if (!terrain.TryHeight(x, z, out float h))
                    {
                        continue;
                    }

                    float depth = h - (c.y - radius * (float)Math.Sqrt(1f - rr));
                    if (depth > best)
                    {
                        best = depth;
                        deepest = new Vector3(x, h, z);
                    }
                }
            }

            return best;
        }

        /// <summary>How far any sample point of the shape lies below the terrain (vertically).</summary>
        public static float TerrainDepth(TerrainCollider terrain, in PhysicsShape shape)
        {
            float best = float.NegativeInfinity;
            if (shape.Kind == ShapeKind.Capsule)
            {
                int steps = (shape.B - shape.A).sqrMagnitude > 1e-8f ? 4 : 0;
                for (int i = 0; i <= steps; i++)
                {
                    Vector3 c = steps == 0 ? shape.A : Vector3.Lerp(shape.A, shape.B, (float)i / steps);
                    best = Math.Max(best, TerrainDepth(terrain, c, shape.Radius, out _));
                }

                return best;
            }

            if (shape.Kind == ShapeKind.Box)
            {
                const int n = 4;
                Vector3 ax = shape.AxisX * shape.Half.x;
                Vector3 ay = shape.AxisY * shape.Half.y;
                Vector3 az = shape.AxisZ * shape.Half.z;
                for (int i = 0; i <= n; i++)
                {
                    for (int j = 0; j <= n; j++)
                    {
                        for (int k = 0; k <= n; k++)
                        {
                            Vector3 p = shape.Center + ax * (2f * i / n - 1f) + ay * (2f * j / n - 1f) + az * (2f * k / n - 1f);
                            if (terrain.TryHeight(p.x, p.z, out float h))
                            {
                                best = Math.Max(best, h - p.y);
                            }
                        }
                    }
                }
            }

            return best;
        }

        private static bool TerrainCast(TerrainCollider terrain, Vector3 o, Vector3 d, float radius, float maxDistance,
            out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = Vector3.zero;
            normal = Vector3.up;
            Bounds box = terrain.EngineComputeBounds();
            Vector3 grow = new Vector3(radius, radius, radius) + new Vector3(0f, 0.01f, 0f);
            float tEnter = 0f;
            float tExit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float min = box.min[i] - grow[i];
                float max = box.max[i] + grow[i];
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min || o[i] > max)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (min - o[i]) / d[i];
                float t2 = (max - o[i]) / d[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }

                tEnter = Math.Max(tEnter, t1);
                tExit = Math.Min(tExit, t2);
                if (tEnter > tExit)
                {
                    return false;
                }
            }

            if (TerrainDepth(terrain, o, radius, out _) >= 0f)
            {
                return false;
            }

            // Terrain casts march along the ray in steps of 0.02 to 0.1, with at most 20000 steps
            // over the span. They then bisect 24 times between the last point above the surface
            // and the first point below it. The hit distance is therefore approximate, and terrain
            // that rises and falls within one step can be passed over. Unity's casts test the
            // heightfield surface directly.
            float step = radius > 0f ? Math.Clamp(radius * 0.5f, 0.02f, 0.1f) : 0.1f;
            float span = tExit - tEnter;
            if (span / step > 20000f)
            {
                step = span / 20000f;
            }

            float previous = tEnter;
            bool previousAbove = TerrainDepth(terrain, o + d * tEnter, radius, out _) < 0f;
            for (float t = tEnter + step; ; t += step)
            {
                float current = Math.Min(t, tExit);
                bool above = TerrainDepth(terrain, o + d * current, radius, out _) < 0f;
                if (previousAbove && !above)
                {
                    float lo = previous;
                    float hi = current;
                    for (int i = 0; i < 24; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (TerrainDepth(terrain, o + d * mid, radius, out _) < 0f)
                        {
                            lo = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }

                    distance = hi;
                    TerrainDepth(terrain, o + d * hi, radius, out Vector3 contact);
                    point = contact;
                    normal = terrain.NormalAt(contact.x, contact.z);
                    return true;
                }

                if (current >= tExit)
                {
                    return false;
                }

                previous = current;
                previousAbove = above;
            }
        }

        // ---- overlaps and penetration ----

        public static bool OverlapsSphere(in PhysicsShape shape, Vector3 center, float radius)
        {
            if (shape.Kind == ShapeKind.Terrain)
            {
                return TerrainDepth(shape.TerrainSource, center, radius, out _) >= 0f;
            }

            return shape.Distance(center) <= radius;
        }

        /// <summary>
        /// Penetration of two shapes: the shortest direction (unit) and distance to move a so the two no longer
        /// overlap. Convex pairs use separating axes (exact for boxes, spheres and capsules); against terrain the
        /// direction is vertical and the distance the depth below the surface.
        /// </summary>
        public static bool Penetration(in PhysicsShape a, in PhysicsShape b, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (a.Kind == ShapeKind.Terrain && b.Kind == ShapeKind.Terrain)
            {
                return false;
            }

            if (a.Kind == ShapeKind.Terrain || b.Kind == ShapeKind.Terrain)
            {
                float depth = a.Kind == ShapeKind.Terrain ? TerrainDepth(a.TerrainSource, b) : TerrainDepth(b.TerrainSource, a);
                if (!(depth > 0f))
                {
                    return false;
                }

                direction = a.Kind == ShapeKind.Terrain ? Vector3.down : Vector3.up;
                distance = depth;
                return true;
            }

            if (!SeparatingAxes(a, b, out direction, out distance) || !(distance > 0f))
            {
                direction = Vector3.zero;
                distance = 0f;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Smallest overlap of the two convex shapes over the candidate axes; false (with a negative or zero
        /// depth) when an axis separates them.
        /// </summary>
        private static bool SeparatingAxes(in PhysicsShape a, in PhysicsShape b, out Vector3 direction, out float depth)
        {
            var axes = new List<Vector3>(24);
            List<Vector3> edgesA = EdgeDirections(a);
            List<Vector3> edgesB = EdgeDirections(b);
            if (a.Kind == ShapeKind.Box)
            {
                axes.AddRange(edgesA);
            }

            if (b.Kind == ShapeKind.Box)
            {
                axes.AddRange(edgesB);
            }

            foreach (Vector3 ea in edgesA)
            {
                foreach (Vector3 eb in edgesB)
                {
                    Vector3 cross = Vector3.Cross(ea, eb);
                    if (cross.sqrMagnitude > 1e-8f)
                    {
                        axes.Add(cross.normalized);
                    }
                }
            }

            ClosestCorePoints(a, b, out Vector3 pa, out Vector3 pb);
            Vector3 between = pb - pa;
            if (between.sqrMagnitude > 1e-12f)
            {
                axes.Add(between.normalized);
            }

            axes.Add(Vector3.right);
            axes.Add(Vector3.up);
            axes.Add(Vector3.forward);

            direction = Vector3.up;
            depth = float.PositiveInfinity;
            foreach (Vector3 axis in axes)
            {
                a.Project(axis, out float aMin, out float aMax);
                b.Project(axis, out float bMin, out float bMax);
                float pushBack = aMax - bMin;
                float pushForward = bMax - aMin;
                float overlap = Math.Min(pushBack, pushForward);
                if (overlap < depth)
                {
                    depth = overlap;
                    direction = pushBack < pushForward ? -axis : axis;
                }

                if (overlap < 0f)
                {
                    return false;
                }
            }

            return true;
        }

        private static List<Vector3> EdgeDirections(in PhysicsShape shape)
        {
            var result = new List<Vector3>(3);
            if (shape.Kind == ShapeKind.Box)
            {
                result.Add(shape.AxisX);
                result.Add(shape.AxisY);
                result.Add(shape.AxisZ);
            }
            else if ((shape.B - shape.A).sqrMagnitude > 1e-12f)
            {
                result.Add((shape.B - shape.A).normalized);
            }

            return result;
        }

        private static void ClosestCorePoints(in PhysicsShape a, in PhysicsShape b, out Vector3 pa, out Vector3 pb)
        {
            if (a.Kind == ShapeKind.Capsule && b.Kind == ShapeKind.Capsule)
            {
                ClosestSegmentSegment(a.A, a.B, b.A, b.B, out pa, out pb);
                return;
            }

            if (a.Kind == ShapeKind.Box && b.Kind == ShapeKind.Box)
            {
                // Boxes have no rounded part: the face and edge axes decide.
                pa = a.Center;
                pb = a.Center;
                return;
            }

            bool boxFirst = a.Kind == ShapeKind.Box;
            PhysicsShape box = boxFirst ? a : b;
            PhysicsShape capsule = boxFirst ? b : a;
            Vector3 onSegment = ClosestSegmentPointToBox(box, capsule.A, capsule.B);
            Vector3 onBox = box.ClosestOnBox(onSegment);
            pa = boxFirst ? onBox : onSegment;
            pb = boxFirst ? onSegment : onBox;
        }

        /// <summary>The point of segment a-b nearest the box (the distance is convex along the segment).</summary>
        private static Vector3 ClosestSegmentPointToBox(in PhysicsShape box, Vector3 a, Vector3 b)
        {
            if ((b - a).sqrMagnitude < 1e-12f)
            {
                return a;
            }

            float lo = 0f;
            float hi = 1f;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                Vector3 p1 = Vector3.Lerp(a, b, m1);
                Vector3 p2 = Vector3.Lerp(a, b, m2);
                if ((p1 - box.ClosestOnBox(p1)).sqrMagnitude <= (p2 - box.ClosestOnBox(p2)).sqrMagnitude)
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }

            return Vector3.Lerp(a, b, (lo + hi) * 0.5f);
        }
    }
}
