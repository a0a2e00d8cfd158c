/*
 * Builds the wireframe gizmo's line meshes at unit scale, returning a new non-serialized Mesh per
 * call for the caller to own and destroy. The ring is an arc that leaves a gap around the knob at
 * forty-five degrees. The knob is a double-pyramid outline whose two tips are the arc's end
 * vertices, and the ticks are radial segments. The arrow is a shaft plus a four-sided pyramid
 * outline along +Z. Everything uses line topology with two indices per segment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace QuaraVel.Core.Visuals.Gizmo.Themes.Wireframe;

/// <summary>Builds unit-scale ring and arrow line meshes.</summary>
internal static class WireframeGizmoMeshBuilder
{
    private const float UnitRadius = 1f;
    private const int ArcSegments = 72;
    private const int KnobAngleDegrees = 45;
    private const int TickIntervalDegrees = 45;

    private const float KnobArcHalfLength = 0.0650f;
    private const float KnobHalfWidth = 0.05525f;
    private const float TickHalfLength = 0.061f;
    private const float ArrowShaftLength = 0.900f;
    private const float ArrowTipLength = 1f;
    private const float ArrowHeadHalfWidth = 0.05f;

    /// <summary>
    ///     Builds a line ring with a knob outline and ticks in the plane whose surface normal is
    ///     <paramref name="normalAxis" />.
    /// </summary>
    public static Mesh CreateUnitRingMesh(Vector3 normalAxis)
    {
        var mesh = new Mesh
        {
            name = $"MBH_WireframeRing_{normalAxis}",
            hideFlags = HideFlags.HideAndDontSave
        };
        var (axisU, axisV) = GizmoRingMath.ResolveRingBasis(normalAxis);

        // The arc starts 0.065 rad past the knob's middle and sweeps the full circle minus 2 ×
        // 0.065 rad, so it ends 0.065 rad before the middle and leaves the knob's span open.
        const float ArcStartRadians = KnobAngleDegrees * Mathf.Deg2Rad + KnobArcHalfLength;
        var arcSweepRadians = 2 * Mathf.PI - 2 * KnobArcHalfLength;

        // The capacities count 73 arc points, 4 knob corners and 7 ticks of 2 points each. The
        // index list holds 72 arc lines, 12 knob lines and 7 ticks, two indices each.
        var vertices = new List<Vector3>(ArcSegments + 1 + 4 + (360 / TickIntervalDegrees - 1) * 2);
        var indices = new List<int>((ArcSegments + 12 + 360 / TickIntervalDegrees - 1) * 2);

        for (var i = 0; i <= ArcSegments; i++)
        {
            var angle = ArcStartRadians + arcSweepRadians * i / ArcSegments;
            vertices.Add(GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius));
            // Only 72 lines are added, because the arc is open and is never joined back to its
            // start.
            if (i < ArcSegments) AppendLine(indices, i, i + 1);
        }

        // The arc's two end vertices double as the knob's tips, so the knob and the arc share
        // vertices.
        const int ArcStartIndex = 0;
        var arcEndIndex = ArcSegments;
        var knobAngle = KnobAngleDegrees * Mathf.Deg2Rad;
        var knobMiddle = GizmoRingMath.PointOnRing(axisU, axisV, knobAngle, UnitRadius);
        var outerIndex = vertices.Count;
        vertices.Add(GizmoRingMath.PointOnRing(axisU, axisV, knobAngle, UnitRadius + KnobHalfWidth));
        var frontIndex = vertices.Count;
        vertices.Add(knobMiddle + normalAxis * KnobHalfWidth);
        var innerIndex = vertices.Count;
        vertices.Add(GizmoRingMath.PointOnRing(axisU, axisV, knobAngle, UnitRadius - KnobHalfWidth));
        var backIndex = vertices.Count;
        vertices.Add(knobMiddle - normalAxis * KnobHalfWidth);

        // Each tip is joined to all four corners, and the corners are then linked into a loop to
        // outline the cross-section.
        AppendLine(indices, ArcStartIndex, outerIndex);
        AppendLine(indices, ArcStartIndex, frontIndex);
        AppendLine(indices, ArcStartIndex, innerIndex);
        AppendLine(indices, ArcStartIndex, backIndex);
        AppendLine(indices, arcEndIndex, outerIndex);
        AppendLine(indices, arcEndIndex, frontIndex);
        AppendLine(indices, arcEndIndex, innerIndex);
        AppendLine(indices, arcEndIndex, backIndex);
        AppendLine(indices, outerIndex, frontIndex);
        AppendLine(indices, frontIndex, innerIndex);
        AppendLine(indices, innerIndex, backIndex);
        AppendLine(indices, backIndex, outerIndex);

        for (var degrees = 0; degrees < 360; degrees += TickIntervalDegrees)
        {
            // Unlike the solid ring, ticks are also drawn at 0, 90, 180 and 270 degrees, giving
            // seven ticks.
            if (degrees == KnobAngleDegrees) continue;
            var angle = degrees * Mathf.Deg2Rad;
            var tickInner = vertices.Count;
            vertices.Add(GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius - TickHalfLength));
            var tickOuter = vertices.Count;
            vertices.Add(GizmoRingMath.PointOnRing(axisU, axisV, angle, UnitRadius + TickHalfLength));
            AppendLine(indices, tickInner, tickOuter);
        }

        mesh.SetVertices(vertices);
        mesh.SetIndices(indices, MeshTopology.Lines, 0, calculateBounds: true);
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>Creates the shaft-plus-pyramid line arrow pointing along +Z.</summary>
    public static Mesh CreateUnitArrowMesh()
    {
        var mesh = new Mesh
        {
            name = "MBH_WireframeArrow",
            hideFlags = HideFlags.HideAndDontSave
        };
        var shoulder = Vector3.forward * ArrowShaftLength;
        var tip = Vector3.forward * ArrowTipLength;
        // Vertex 0 is the centre, 1 the shoulder, 2 the tip, and 3 to 6 the head corners to the
        // left, right, up and down.
        var vertices = new[]
        {
            Vector3.zero,
            shoulder,
            tip,
            shoulder + Vector3.left * ArrowHeadHalfWidth,
            shoulder + Vector3.right * ArrowHeadHalfWidth,
            shoulder + Vector3.up * ArrowHeadHalfWidth,
            shoulder + Vector3.down * ArrowHeadHalfWidth
        };
        // The shaft runs 0–1, four edges run from the tip to the corners, and the base loops left,
        // up, right, down and back to left.
        var indices = new[]
        {
            0, 1,
            2, 3,
            2, 4,
            2, 5,
            2, 6,
            3, 5,
            5, 4,
            4, 6,
            6, 3
        };

        mesh.vertices = vertices;
        mesh.SetIndices(indices, MeshTopology.Lines, 0);
        mesh.RecalculateBounds();
        return mesh;
    }

    private static void AppendLine(List<int> indices, int startIndex, int endIndex)
    {
        indices.Add(startIndex);
        indices.Add(endIndex);
    }
}
