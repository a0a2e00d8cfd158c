/*
 * Immutable bundle of every input a gizmo backend needs for one frame: centre, radius and scale,
 * three ring orientations, the active rotation axes, three translation directions, six colours and
 * a lighting flag. GizmoController builds one each LateUpdate and passes it to Render by
 * in-reference; because the struct is readonly, that passing involves no defensive copies.
 */
using UnityEngine;

namespace QuaraVel.Core.Visuals.Gizmo
{
    /// <summary>Per-frame drawing inputs shared by every Gizmo rendering backend.</summary>
    public readonly struct GizmoDrawContext
    {
        public readonly Vector3 Center;
        /// <summary>
        /// Radius comes from the target's collider bounds and Scale from configuration; backends
        /// multiply the two to size both rings and arrows.
        /// </summary>
        public readonly float Radius;
        public readonly float Scale;
        public readonly Quaternion PitchRingBasis;
        public readonly Quaternion YawRingBasis;
        public readonly Quaternion RollRingBasis;
        /// <summary>
        /// A flag set that DrawAxisRing tests with a bitwise AND, so more than one ring can be
        /// highlighted at once.
        /// </summary>
        public readonly Core.State.RotationAxis ActiveAxes;
        /// <summary>
        /// Arrow directions in world space; a near-zero vector makes DrawAxisArrow fall back to an
        /// identity orientation.
        /// </summary>
        public readonly Vector3 RightAxis;
        public readonly Vector3 UpAxis;
        public readonly Vector3 ForwardAxis;
        public readonly Color PitchRingColor;
        public readonly Color YawRingColor;
        public readonly Color RollRingColor;
        public readonly Color RightArrowColor;
        public readonly Color UpArrowColor;
        public readonly Color ForwardArrowColor;
        public readonly bool UseLighting;

        public GizmoDrawContext(Vector3 center, float radius, float scale,
                                Quaternion pitchRingBasis, Quaternion yawRingBasis, Quaternion rollRingBasis,
                                Core.State.RotationAxis activeAxes, Vector3 rightAxis, Vector3 upAxis, Vector3 forwardAxis,
                                Color pitchRingColor, Color yawRingColor, Color rollRingColor,
                                Color rightArrowColor, Color upArrowColor, Color forwardArrowColor,
                                bool useLighting)
        {
            Center = center;
            Radius = radius;
            Scale = scale;
            PitchRingBasis = pitchRingBasis;
            YawRingBasis = yawRingBasis;
            RollRingBasis = rollRingBasis;
            ActiveAxes = activeAxes;
            RightAxis = rightAxis;
            UpAxis = upAxis;
            ForwardAxis = forwardAxis;
            PitchRingColor = pitchRingColor;
            YawRingColor = yawRingColor;
            RollRingColor = rollRingColor;
            RightArrowColor = rightArrowColor;
            UpArrowColor = upArrowColor;
            ForwardArrowColor = forwardArrowColor;
            UseLighting = useLighting;
        }
    }
}
