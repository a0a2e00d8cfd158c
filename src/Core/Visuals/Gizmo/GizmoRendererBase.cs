/*
 * Template for gizmo backends. Render records the lighting flag, asks the subclass to make sure
 * its resources exist, then draws three rotation rings and three translation arrows through the
 * abstract DrawRing and DrawArrow hooks, each receiving a ready-built TRS matrix. Subclasses
 * supply the style, the active-ring multiplier, the arrow length factor, resource setup and
 * Dispose; OnHide does nothing unless overridden.
 */
using System;
using UnityEngine;

namespace QuaraVel.Core.Visuals.Gizmo
{
    public abstract class GizmoRendererBase : IGizmoRenderer, IDisposable
    {
        public abstract Configuration.GizmoStyle Style { get; }
        protected bool UseLighting { get; private set; }

        /// <summary>Backend-specific highlight multiplier for the focused rotation ring.</summary>
        protected abstract float ActiveRingScaleMultiplier { get; }
        /// <summary>Backend-specific arrow length multiplier applied on top of the shared gizmo scale.</summary>
        protected abstract float ArrowLengthScale { get; }

        public void Render(in GizmoDrawContext context)
        {
            // Set before EnsureResources so a subclass creating resources can already see this
            // frame's lighting choice.
            UseLighting = context.UseLighting;
            // When this returns false the whole frame is skipped and neither rings nor arrows are
            // drawn.
            if (!EnsureResources())
            {
                return;
            }

            DrawAxisRing(in context, GizmoAxis.X, Core.State.RotationAxis.Pitch, context.PitchRingBasis, context.PitchRingColor);
            DrawAxisRing(in context, GizmoAxis.Y, Core.State.RotationAxis.Yaw, context.YawRingBasis, context.YawRingColor);
            DrawAxisRing(in context, GizmoAxis.Z, Core.State.RotationAxis.Roll, context.RollRingBasis, context.RollRingColor);

            // All three arrows share one length, and it does not depend on the active axis: radius
            // 2, scale 1.5 and ArrowLengthScale 0.8 give 2.4.
            var arrowScale = context.Radius * context.Scale * ArrowLengthScale;
            DrawAxisArrow(GizmoAxis.X, context.Center, context.RightAxis, context.RightArrowColor, arrowScale);
            DrawAxisArrow(GizmoAxis.Y, context.Center, context.UpAxis, context.UpArrowColor, arrowScale);
            DrawAxisArrow(GizmoAxis.Z, context.Center, context.ForwardAxis, context.ForwardArrowColor, arrowScale);
        }

        public virtual void OnHide()
        {
        }

        public abstract void Dispose();

        /// <summary>
        /// Unity's overloaded truth test also treats already-destroyed objects as false. Nulling
        /// the reference makes repeated calls do nothing.
        /// </summary>
        protected static void DestroyUnityObject<T>(ref T unityObject) where T : UnityEngine.Object
        {
            if (unityObject)
            {
                UnityEngine.Object.Destroy(unityObject);
                unityObject = null;
            }
        }

        private void DrawAxisRing(in GizmoDrawContext context, GizmoAxis axis,
                                  Core.State.RotationAxis rotationAxis, Quaternion ringBasis, Color color)
        {
            // For example, ActiveAxes of Pitch|Yaw marks both the pitch and yaw rings active,
            // leaving only roll at normal size.
            bool isActive = (context.ActiveAxes & rotationAxis) != 0;

            // Enlarge the ring of an active axis to draw attention to it.
            var ringScale = context.Radius * context.Scale * (isActive ? ActiveRingScaleMultiplier : 1f);
            // Scaling is uniform; ringScale is also passed separately so the hook can use the size
            // without decomposing the matrix.
            Matrix4x4 ringMatrix = Matrix4x4.TRS(context.Center, ringBasis, Vector3.one * ringScale);
            DrawRing(axis, ringMatrix, ringScale, color, isActive);
        }

        private void DrawAxisArrow(GizmoAxis axis, Vector3 origin, Vector3 direction, Color color, float arrowScale)
        {
            // FromToRotation turns local +Z toward the direction. A near-zero direction has no
            // defined rotation, so identity is used and the arrow points along world +Z.
            Quaternion orientation = direction.sqrMagnitude > 0.0001f
                ? Quaternion.FromToRotation(Vector3.forward, direction)
                : Quaternion.identity;
            Matrix4x4 arrowMatrix = Matrix4x4.TRS(origin, orientation, Vector3.one * arrowScale);
            DrawArrow(axis, arrowMatrix, arrowScale, color);
        }

        /// <summary>Ensures any required backend resources exist before drawing. Returns false to skip this frame.</summary>
        protected abstract bool EnsureResources();
        protected abstract void DrawRing(GizmoAxis axis, Matrix4x4 matrix, float ringScale, Color color, bool isActive);
        protected abstract void DrawArrow(GizmoAxis axis, Matrix4x4 matrix, float arrowScale, Color color);
    }
}
