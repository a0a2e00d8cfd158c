// Stand-in for UnityEngine's Graphics immediate draws (DrawMesh, RenderMesh) and RenderParams: nothing is drawn;
// each call is recorded in Graphics.Calls (mesh, matrix, material and a copy of the property block) so the
// host and the tests can see what a frame drew. Also the UnityEngine.Rendering enums the callers use.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
        ForceNoMotion = 2
    }

    public struct RenderParams
    {
        public RenderParams(Material mat)
        {
            material = mat;
            matProps = null;
            layer = 0;
            renderingLayerMask = 1u;
            camera = null;
            motionVectorMode = MotionVectorGenerationMode.Camera;
            lightProbeUsage = LightProbeUsage.Off;
            shadowCastingMode = ShadowCastingMode.Off;
            receiveShadows = false;
            worldBounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public Material material { get; set; }

        public MaterialPropertyBlock matProps { get; set; }

        public int layer { get; set; }

        public uint renderingLayerMask { get; set; }

        public Camera camera { get; set; }

        public MotionVectorGenerationMode motionVectorMode { get; set; }

        public LightProbeUsage lightProbeUsage { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; }

        public bool receiveShadows { get; set; }

        public Bounds worldBounds { get; set; }
    }

    public static class Graphics
    {
        /// <summary>Not in Unity: one recorded draw.</summary>
        public sealed class DrawCall
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
            public Material material;

            /// <summary>A copy of the block as it was at the call, or null.</summary>
            public MaterialPropertyBlock properties;

            /// <summary>True for RenderMesh, false for DrawMesh.</summary>
            public bool renderMesh;

            /// <summary>RenderMesh's previous object-to-world matrix (motion vectors), when given.</summary>
            public Matrix4x4? previousMatrix;

            public MotionVectorGenerationMode motionVectorMode;
        }

        /// <summary>Not in Unity: every draw since the last ClearCalls.</summary>
        public static readonly List<DrawCall> Calls = new List<DrawCall>();

        /// <summary>Not in Unity: forgets the recorded draws.</summary>
        public static void ClearCalls() => Calls.Clear();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            DrawMesh(mesh, matrix, material, layer, null, 0, null);
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera,
            int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true,
            bool receiveShadows = true, bool useLightProbes = true)
        {
            Check(mesh, material, submeshIndex);
            Calls.Add(new DrawCall
            {
                mesh = mesh,
                matrix = matrix,
                material = material,
                properties = properties?.Copy(),
                renderMesh = false,
                motionVectorMode = MotionVectorGenerationMode.Camera
            });
        }

        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld,
            Matrix4x4? prevObjectToWorld = null)
        {
            Check(mesh, rparams.material, submeshIndex);
            Calls.Add(new DrawCall
            {
                mesh = mesh,
                matrix = objectToWorld,
                material = rparams.material,
                properties = rparams.matProps?.Copy(),
                renderMesh = true,
                previousMatrix = prevObjectToWorld,
                motionVectorMode = rparams.motionVectorMode
            });
        }

        private static void Check(Mesh mesh, Material material, int submeshIndex)
        {
            if (Object.IsNullOrDestroyed(mesh))
            {
                throw new ArgumentNullException(nameof(mesh));
            }

            if (Object.IsNullOrDestroyed(material))
            {
                throw new ArgumentNullException(nameof(material));
            }

            if (submeshIndex < 0 || submeshIndex >= mesh.subMeshCount)
            {
                throw new ArgumentOutOfRangeException(nameof(submeshIndex), "submeshIndex out of bounds");
            }
        }
    }
}
