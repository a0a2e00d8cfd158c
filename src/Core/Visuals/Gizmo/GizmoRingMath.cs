using UnityEngine;

namespace QuaraVel.Core.Visuals.Gizmo;

/// <summary>Shared ring math for gizmo renderers with different ring plane conventions.</summary>
internal static class GizmoRingMath
{
    /// <summary>
    ///     Rings are planar in YZ for the +X normal, XZ for the +Y normal, and XY for the
    ///     +Z normal. Angles begin at the ring's first in-plane axis and advance toward the second.
    /// </summary>
    public static (Vector3 AxisU, Vector3 AxisV) ResolveRingBasis(Vector3 normalAxis)
    {
        // This uses exact equality, so any other normal, including negative or non-unit axes, gets
        // the XY basis.
        if (normalAxis == Vector3.right) return (Vector3.up, Vector3.forward);
        if (normalAxis == Vector3.up) return (Vector3.right, Vector3.forward);
        return (Vector3.right, Vector3.up);
    }

    /// <summary>Point on a ring given its basis, angular position in radians, and radius.</summary>
    public static Vector3 PointOnRing(Vector3 axisU, Vector3 axisV, float angleRadians, float ringRadius)
    {
        // Example: for the +Y normal, angle π/2 and radius 2 give (0, 0, 2).
        return axisU * (Mathf.Cos(angleRadians) * ringRadius) +
               axisV * (Mathf.Sin(angleRadians) * ringRadius);
    }
}
