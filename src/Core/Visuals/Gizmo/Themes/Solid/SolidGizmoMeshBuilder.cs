/*
 * Fills caller-owned Mesh objects with the solid gizmo's ring and arrow geometry and bakes a grey
 * brightness into each vertex colour from a light direction. Each rebuild calls BeginMesh to store
 * the light and clear the shared static lists, appends geometry through the Add helpers, and ends
 * with ApplyTo copying the lists into the mesh. Because those lists and the light are shared
 * static state, two builds must not interleave. Tube parts share vertices between neighbouring
 * cross-sections for smooth shading. Flat faces get their own vertices and a single normal turned
 * away from an interior point, and every triangle's winding is then matched to its vertex normals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.Visuals.Gizmo.Themes.Solid;

/// <summary>
///     Builds the solid gizmo ring and arrow as triangle meshes whose per
///     vertex colours carry baked lighting.
/// </summary>
internal static class SolidGizmoMeshBuilder
{
    /// <summary>
    /// The ring is built at this radius in mesh units, and the knob and tick sizes below are
    /// measured against it.
    /// </summary>
    private const float UnitRadius = 1f;
    /// <summary>
    /// 72 segments puts a tube cross-section every 5 degrees.
    /// </summary>
    private const int ArcSegments = 72;
    private const int KnobAngleDegrees = 45;
    private const int TickIntervalDegrees = 45;

    /// <summary>
    /// Added directly to an angle in radians, so at unit radius it is both the arc length and the
    /// angle from the knob's middle to each tip.
    /// </summary>
    private const float KnobArcHalfLength = 0.0975f;
    private const float KnobHalfWidth = 0.082875f;
    private const float TickHalfLength = 0.0915f;
    private const float ArrowShaftLength = 0.912f;
    private const float ArrowTipLength = 1f;
    private const float ArrowHeadHalfWidth = 0.044f;
    private const int TubeSides = 8;
    private const int RingCrossingIntervalDegrees = 90;
    /// <summary>
    /// Brightness floor for faces pointing straight away from the light.
    /// </summary>
    private const float ShadedBrightness = 0.35f;

    /// <summary>
    /// Scratch lists reused by every build to avoid per-build allocation; the capacities are only
    /// starting sizes.
    /// </summary>
    private static readonly List<Vector3> Vertices = new(1024);
    private static readonly List<Vector3> Normals = new(1024);
    private static readonly List<Vector4> Tangents = new(1024);
    private static readonly List<Color> Colors = new(1024);
    private static readonly List<int> Indices = new(4096);
    /// <summary>
    /// Light direction for the current build, read by AddVertex when it bakes each vertex colour.
    /// </summary>
    private static Vector3 _lightDirection;

    /// <summary>Creates the reusable, non-serialized mesh object one gizmo axis will rebuild.</summary>
    public static Mesh CreateMesh(string name)
    {
        return new Mesh { name = name, hideFlags = HideFlags.HideAndDontSave };
    }

    /// <summary>
    ///     Rebuilds the tube ring whose surface normal is <paramref name="normalAxis" />,
    ///     with a knob at forty-five degrees and ticks between the ring crossings.
    /// </summary>
    public static void RebuildRingMesh(Mesh mesh, Vector3 normalAxis, float tubeRadius, Vector3 lightDirection)
    {
        // Must come first: it clears geometry left over from the previous build and sets the light
        // used by every vertex added below.
        BeginMesh(lightDirection);

        var (axisU, axisV) = GizmoRingMath.ResolveRingBasis(normalAxis);

        // Index of the first tube vertex, which is 0 right after BeginMesh.
        var ringStart = Vertices.Count;
        // Runs to ArcSegments inclusive, giving 73 cross-sections. The last one lands at 2π on top
        // of the first, so the quads can close the loop without wrapping indices.
        for (var i = 0; i <= ArcSegments; i++)
        {
            var angle = 2 * Mathf.PI * i / ArcSegments;
            var center = GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius);
            // The ring point a quarter turn ahead equals the ring's direction of travel at this
            // angle and becomes the tube tangent.
            var tangent = GizmoRingMath.PointOnRing(axisU, axisV, angle + Mathf.PI / 2, UnitRadius);
            // The cross-section spans the radial direction and the ring normal, so the tube
            // normals point outward in that plane.
            AddTubeRing(center * UnitRadius, center, normalAxis, tangent, tubeRadius);
        }

        // 72 segments times 8 sides gives 576 quads.
        AddTubeQuads(ringStart, ArcSegments);

        AddKnob(axisU, axisV, normalAxis);

        for (var degrees = 0; degrees < 360; degrees += TickIntervalDegrees)
        {
            // Of the eight 45-degree steps, the knob angle and the multiples of 90 are skipped,
            // leaving ticks at 135, 225 and 315 degrees.
            if (degrees == KnobAngleDegrees || degrees % RingCrossingIntervalDegrees == 0) continue;
            // The tube radius is passed as the tick's half-thickness, so ticks are as thick as the
            // tube.
            AddTick(axisU, axisV, normalAxis, degrees * Mathf.Deg2Rad, tubeRadius);
        }

        ApplyTo(mesh);
    }

    /// <summary>
    ///     Rebuilds the arrow as a round tube shaft from the gizmo centre to the
    ///     shoulder and an eight-sided, flat-shaded cone head up to the tip.
    /// </summary>
    public static void RebuildArrowMesh(Mesh mesh, float rodRadius, Vector3 lightDirection)
    {
        BeginMesh(lightDirection);

        var shaftStart = Vertices.Count;
        var shoulder = Vector3.forward * ArrowShaftLength;
        var tip = Vector3.forward * ArrowTipLength;
        // The shaft is one open tube segment running from the centre to the shoulder, with no end
        // caps.
        AddTubeRing(Vector3.zero, Vector3.right, Vector3.up, Vector3.forward, rodRadius);
        AddTubeRing(shoulder, Vector3.right, Vector3.up, Vector3.forward, rodRadius);
        AddTubeQuads(shaftStart, 1);

        // The interior point lies a quarter of the way from shoulder to tip. It sits inside the
        // head, so both the side faces and the base faces are turned away from it.
        var headInterior = Vector3.Lerp(shoulder, tip, 0.25f);

        // Each of the eight steps adds one side triangle to the tip and one base triangle fanned
        // from the shoulder centre, each with its own vertices.
        for (var i = 0; i < TubeSides; i++)
        {
            var leftAngle = 2 * Mathf.PI * i / TubeSides;
            var rightAngle = 2 * Mathf.PI * (i + 1) / TubeSides;
            var left = shoulder + GizmoRingMath.PointOnRing(Vector3.right, Vector3.up, leftAngle,
                ArrowHeadHalfWidth);
            var right = shoulder + GizmoRingMath.PointOnRing(Vector3.right, Vector3.up, rightAngle,
                ArrowHeadHalfWidth);
            AddFlatTriangle(tip, left, right, headInterior);
            AddFlatTriangle(shoulder, left, right, headInterior);
        }

        ApplyTo(mesh);
    }

    private static void BeginMesh(Vector3 lightDirection)
    {
        _lightDirection = lightDirection;
        Vertices.Clear();
        Normals.Clear();
        Tangents.Clear();
        Colors.Clear();
        Indices.Clear();
    }

    private static void ApplyTo(Mesh mesh)
    {
        // Clearing first drops the old triangles, so they cannot point past a shorter new vertex
        // list while the arrays are replaced.
        mesh.Clear();
        mesh.SetVertices(Vertices);
        mesh.SetNormals(Normals);
        mesh.SetTangents(Tangents);
        mesh.SetColors(Colors);
        mesh.SetTriangles(Indices, 0);
    }

    /// <summary>
    ///     Emits one smooth-shaded ring of tube vertices: normals fan out over the
    ///     tube's own cross-section, tangents run along the tube.
    /// </summary>
    private static void AddTubeRing(Vector3 center, Vector3 sideA, Vector3 sideB, Vector3 along,
        float radius)
    {
        // Nine vertices per cross-section; the last repeats the first position so the seam has its
        // own texture-free duplicate and quads need no wraparound.
        for (var i = 0; i <= TubeSides; i++)
        {
            var angle = 2 * Mathf.PI * i / TubeSides;
            // This is a unit normal only when sideA and sideB are perpendicular unit vectors, as
            // they are for the ring and arrow callers.
            var normal = sideA * Mathf.Cos(angle) + sideB * Mathf.Sin(angle);
            AddVertex(center + normal * radius, normal, along);
        }
    }

    /// <summary>Joins two consecutive tube-vertex rings with quads sharing their boundary edge.</summary>
    private static void AddTubeQuads(int firstVertex, int segmentCount)
    {
        // Nine, counting the duplicated seam vertex.
        var ringSize = TubeSides + 1;
        for (var ring = 0; ring < segmentCount; ring++)
        {
            for (var side = 0; side < TubeSides; side++)
            {
                var cornerA = firstVertex + ring * ringSize + side;
                // For example, with firstVertex 0, ring 0 and side 2, the corners are 2, 3, 12 and
                // 11, two neighbours on this cross-section and their partners on the next one.
                AddQuad(cornerA, cornerA + 1, cornerA + ringSize + 1, cornerA + ringSize);
            }
        }
    }

    /// <summary>The knob: two four-sided pyramids pointing both ways along the ring.</summary>
    private static void AddKnob(Vector3 axisU, Vector3 axisV, Vector3 normalAxis)
    {
        var middleAngle = KnobAngleDegrees * Mathf.Deg2Rad;
        var middle = GizmoRingMath.PointOnRing(axisU, axisV, middleAngle, UnitRadius);
        // The four cross-section corners sit around the ring point at 45 degrees, offset by
        // KnobHalfWidth radially outward, radially inward, and both ways along the ring normal.
        var outerCorner = GizmoRingMath.PointOnRing(axisU, axisV, middleAngle, UnitRadius + KnobHalfWidth);
        var innerCorner = GizmoRingMath.PointOnRing(axisU, axisV, middleAngle, UnitRadius - KnobHalfWidth);
        var frontCorner = middle + normalAxis * KnobHalfWidth;
        var backCorner = middle - normalAxis * KnobHalfWidth;

        // The two halves put their tips on the ring at 45 degrees plus and minus KnobArcHalfLength
        // radians, giving a diamond stretched along the ring.
        AddKnobHalf(middle,
            GizmoRingMath.PointOnRing(axisU, axisV, middleAngle + KnobArcHalfLength, UnitRadius),
            outerCorner, frontCorner, innerCorner, backCorner);
        AddKnobHalf(middle,
            GizmoRingMath.PointOnRing(axisU, axisV, middleAngle - KnobArcHalfLength, UnitRadius),
            outerCorner, frontCorner, innerCorner, backCorner);
    }

    /// <summary>Four triangles from the tip to consecutive corners of the knob's cross-section.</summary>
    private static void AddKnobHalf(Vector3 center, Vector3 tip,
        Vector3 cornerA, Vector3 cornerB, Vector3 cornerC, Vector3 cornerD)
    {
        // The knob's middle serves as the interior point, so all eight faces end up pointing
        // outward.
        AddFlatTriangle(tip, cornerA, cornerB, center);
        AddFlatTriangle(tip, cornerB, cornerC, center);
        AddFlatTriangle(tip, cornerC, cornerD, center);
        AddFlatTriangle(tip, cornerD, cornerA, center);
    }

    private static void AddTick(Vector3 axisU, Vector3 axisV, Vector3 normalAxis,
        float angle, float halfThickness)
    {
        var center = GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius);
        var inner = GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius - TickHalfLength);
        var outer = GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius + TickHalfLength);
        // A quarter-turn ring point scaled by the half-thickness offsets along the ring, and front
        // offsets along the normal. Together they make a box spanning 2 × 0.0915 = 0.183 radially.
        var tangent = GizmoRingMath.PointOnRing(axisU, axisV, angle + Mathf.PI / 2, halfThickness);
        var front = normalAxis * halfThickness;

        // The six faces are back, front, the two along-ring sides, the inner end and the outer
        // end, each turned away from the tick's centre.
        AddFlatQuad(inner - tangent - front, inner + tangent - front, outer + tangent - front,
            outer - tangent - front, center);
        AddFlatQuad(inner - tangent + front, inner + tangent + front, outer + tangent + front,
            outer - tangent + front, center);
        AddFlatQuad(inner - tangent - front, inner - tangent + front, outer - tangent + front,
            outer - tangent - front, center);
        AddFlatQuad(inner + tangent - front, inner + tangent + front, outer + tangent + front,
            outer + tangent - front, center);
        AddFlatQuad(inner - tangent - front, inner + tangent - front, inner + tangent + front,
            inner - tangent + front, center);
        AddFlatQuad(outer - tangent - front, outer + tangent - front, outer + tangent + front,
            outer - tangent + front, center);
    }

    private static void AddFlatTriangle(Vector3 cornerA, Vector3 cornerB, Vector3 cornerC, Vector3 inside)
    {
        var normal = ResolveFaceNormal(cornerA, cornerB, cornerC, inside);
        // The tangent follows the first edge, so every vertex of the face shares one tangent.
        var along = (cornerB - cornerA).normalized;
        var firstVertex = Vertices.Count;
        AddVertex(cornerA, normal, along);
        AddVertex(cornerB, normal, along);
        AddVertex(cornerC, normal, along);
        AddTriangle(firstVertex, firstVertex + 1, firstVertex + 2);
    }

    private static void AddFlatQuad(Vector3 cornerA, Vector3 cornerB, Vector3 cornerC, Vector3 cornerD,
        Vector3 inside)
    {
        var normal = ResolveFaceNormal(cornerA, cornerB, cornerC, inside);
        var along = (cornerB - cornerA).normalized;
        var firstVertex = Vertices.Count;
        AddVertex(cornerA, normal, along);
        AddVertex(cornerB, normal, along);
        AddVertex(cornerC, normal, along);
        AddVertex(cornerD, normal, along);
        AddQuad(firstVertex, firstVertex + 1, firstVertex + 2, firstVertex + 3);
    }

    private static Vector3 ResolveFaceNormal(Vector3 cornerA, Vector3 cornerB, Vector3 cornerC,
        Vector3 inside)
    {
        var facing = Vector3.Cross(cornerB - cornerA, cornerC - cornerA).normalized;
        // The vector from the interior point to the face's centroid points outward, and the cross
        // product is flipped whenever it disagrees with that vector.
        var outward = (cornerA + cornerB + cornerC) / 3 - inside;
        return Vector3.Dot(facing, outward) < 0 ? -facing : facing;
    }

    private static void AddVertex(Vector3 position, Vector3 normal, Vector3 along)
    {
        Vertices.Add(position);
        Normals.Add(normal);
        // A w of 1 gives a fixed tangent handedness.
        Tangents.Add(new Vector4(along.x, along.y, along.z, 1f));
        // The normal-to-light dot product in [-1, 1] maps to [0, 1], and Lerp clamps it. For
        // example, dot 0 gives lit 0.5 and a brightness of 0.35 + 0.65 × 0.5 = 0.675; dot 1 gives
        // full brightness.
        var lit = 0.5f + 0.5f * Vector3.Dot(normal, _lightDirection);
        var brightness = Mathf.Lerp(ShadedBrightness, 1f, lit);
        Colors.Add(new Color(brightness, brightness, brightness, 1f));
    }

    /// <summary>Quad corners run around the face, starting at the corner diagonal from the third.</summary>
    private static void AddQuad(int cornerA, int cornerB, int cornerC, int cornerD)
    {
        // Splits the quad along the A–C diagonal.
        AddTriangle(cornerA, cornerB, cornerC);
        AddTriangle(cornerA, cornerC, cornerD);
    }

    private static void AddTriangle(int cornerA, int cornerB, int cornerC)
    {
        // When the triangle's geometric facing disagrees with the sum of its vertex normals, B and
        // C are swapped. Callers can therefore pass corners in either order.
        var winding = Vector3.Cross(Vertices[cornerB] - Vertices[cornerA],
            Vertices[cornerC] - Vertices[cornerA]);
        var outward = Normals[cornerA] + Normals[cornerB] + Normals[cornerC];
        if (Vector3.Dot(winding, outward) < 0) (cornerB, cornerC) = (cornerC, cornerB);

        Indices.Add(cornerA);
        Indices.Add(cornerB);
        Indices.Add(cornerC);
    }
}
