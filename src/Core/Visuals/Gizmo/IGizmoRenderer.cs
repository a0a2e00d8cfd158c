using System;

namespace QuaraVel.Core.Visuals.Gizmo
{
    /// <summary>
    /// One gizmo drawing style, as GizmoController drives it.
    /// </summary>
    public interface IGizmoRenderer : IDisposable
    {
        Configuration.GizmoStyle Style { get; }

        void Render(in GizmoDrawContext context);

        void OnHide();
    }
}
