// Stand-in for UnityEngine's Camera (with Camera.main), Light and ParticleSystemForceField: components that keep
// their settings; nothing is rendered or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_cameras = new List<Camera>();

        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera"; failing that (not Unity), the first
        /// enabled camera on an active object, in creation order.
        /// </summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c.m_Destroyed);
                Camera first = null;
                foreach (Camera camera in s_cameras)
                {
                    if (!camera.isActiveAndEnabled)
                    {
                        continue;
                    }

                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }

                    first ??= camera;
                }

                return first;
            }
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Rectangle = 3,
        Disc = 4
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public enum ParticleSystemForceFieldShape
    {
        Sphere = 0,
        Hemisphere = 1,
        Cylinder = 2,
        Box = 3
    }

    /// <summary>Unity's ParticleSystem component; here only the holder of MinMaxCurve.</summary>
    public sealed class ParticleSystem : Component
    {
        public enum MinMaxCurveMode
        {
            Constant = 0,
            Curve = 1,
            TwoCurves = 2,
            TwoConstants = 3
        }

        /// <summary>A constant (or a pair of constants); the curve modes are not kept.</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = MinMaxCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurveMode mode { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set
                {
                    constantMin = value;
                    constantMax = value;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public sealed class ParticleSystemForceField : Behaviour
    {
        public ParticleSystemForceFieldShape shape { get; set; } = ParticleSystemForceFieldShape.Sphere;

        public float startRange { get; set; }

        public float endRange { get; set; } = 1f;

        public ParticleSystem.MinMaxCurve gravity { get; set; }

        public ParticleSystem.MinMaxCurve gravityFocus { get; set; }

        public ParticleSystem.MinMaxCurve drag { get; set; } = 1f;
    }
}
