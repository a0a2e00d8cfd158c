namespace QuaraVel.Core.Visuals.Gizmo
{
    /// <summary>
    /// The three gizmo axes. The order matters: renderers index per-axis arrays with (int)axis.
    /// </summary>
    public enum GizmoAxis
    {
        X,
        Y,
        Z
    }
}
