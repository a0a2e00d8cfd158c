// Stand-in for UnityEngine's Camera (with Camera.main), Light and ParticleSystemForceField: components that keep
// their settings; nothing is rendered or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_cameras = new List<Camera>();

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float fieldOfView { get; set; } = 60f;

        public float aspect { get; set; } = 16f / 9f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public int cullingMask { get; set; } = -1;

        public float depth { get; set; }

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

        public static Camera[] allCameras
        {
            get
            {
                s_cameras.RemoveAll(c => c.m_Destroyed);
                return s_cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;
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

        public float innerSpotAngle { get; set; } = 21.8f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public float shadowStrength { get; set; } = 1f;

        public int cullingMask { get; set; } = -1;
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

            public MinMaxCurve(float min, float max)
            {
                mode = MinMaxCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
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

            public float Evaluate(float time) => Evaluate(time, 1f);

            public float Evaluate(float time, float lerpFactor) =>
                mode == MinMaxCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerpFactor) : constantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public sealed class ParticleSystemForceField : Behaviour
    {
        public ParticleSystemForceFieldShape shape { get; set; } = ParticleSystemForceFieldShape.Sphere;

        public float startRange { get; set; }

        public float endRange { get; set; } = 1f;

        public float length { get; set; }

        public ParticleSystem.MinMaxCurve directionX { get; set; }

        public ParticleSystem.MinMaxCurve directionY { get; set; }

        public ParticleSystem.MinMaxCurve directionZ { get; set; }

        public ParticleSystem.MinMaxCurve gravity { get; set; }

        public ParticleSystem.MinMaxCurve gravityFocus { get; set; }

        public ParticleSystem.MinMaxCurve rotationSpeed { get; set; }

        public ParticleSystem.MinMaxCurve rotationAttraction { get; set; }

        public ParticleSystem.MinMaxCurve drag { get; set; } = 1f;

        public bool multiplyDragByParticleSize { get; set; } = true;

        public bool multiplyDragByParticleVelocity { get; set; } = true;
    }
}
