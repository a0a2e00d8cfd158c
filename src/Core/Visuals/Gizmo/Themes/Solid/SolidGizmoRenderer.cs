using QuaraVel.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace QuaraVel.Core.Visuals.Gizmo.Themes.Solid
{
    /// <summary>
    /// The Solid gizmo style. The ring and arrow meshes and the materials are kept between frames and drawn with
    /// Graphics.RenderMesh, and a mesh is only rebuilt when its tube radius or baked light changes.
    /// <br/>
    /// With EnableGizmoLighting the material is the game's Custom/Piece shader with rain, snow and value noise
    /// cleared. Without it the same meshes use the unlit Hidden/Internal-Colored shader.
    /// </summary>
    public sealed class SolidGizmoRenderer : GizmoRendererBase
    {
        /// <summary>
        /// The name of the Custom/Piece shader in Jotunn's prefab cache, used when lighting is enabled.
        /// </summary>
        private const string PieceShaderAssetName = "Piece";

        /// <summary>
        /// The stock shader used when lighting is disabled.
        /// </summary>
        private const string UnlitShaderName = "Hidden/Internal-Colored";

        /// <summary>
        /// The tube radius, in game units, of a ring. It is divided by the ring scale, so the scale in the matrix
        /// brings it back to this size.
        /// </summary>
        private const float RingTubeRadius = 0.03f;

        /// <summary>
        /// The tube radius, in game units, of an arrow rod.
        /// </summary>
        private const float ArrowRodRadius = 0.026f;

        /// <summary>
        /// The brightness of the rings that are not being hovered, to tell a grabbable handle apart from one in use.
        /// </summary>
        private const float InactiveBrightness = 0.55f;

        /// <summary>
        /// The brightness of the handles in the unlit fallback.
        /// </summary>
        private const float UnlitBrightness = 0.75f;

        /// <summary>
        /// The share of the handle colour written as emission.
        /// </summary>
        private const float Glow = 0.2f;

        /// <summary>
        /// The hovered ring is glossier than the others. Arrows always use the inactive value,
        /// whether or not they are in use.
        /// </summary>
        private const float ActiveGlossiness = 0.225f;
        private const float InactiveGlossiness = 0.1f;

        /// <summary>
        /// The render queue of the unlit material.
        /// </summary>
        private const int LateRenderQueue = 3101;

        /// <summary>
        /// The squared change of the baked light direction below which a mesh is not rebuilt.
        /// </summary>
        private const float BakedLightTolerance = 0.000001f;

        /// <summary>
        /// The property IDs are resolved once, because SetSurface writes them for every handle on
        /// every frame.
        /// </summary>
        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
        private static readonly int EmissionColorPropertyId = Shader.PropertyToID("_EmissionColor");
        private static readonly int GlossinessPropertyId = Shader.PropertyToID("_Glossiness");

        // The normal of each axis ring, indexed by GizmoAxis.
        private static readonly Vector3[] RingNormals =
        {
            Vector3.right,
            Vector3.up,
            Vector3.forward
        };

        /// <summary>
        /// One block serves every draw. SetSurface writes all three values before each Draw, so a
        /// handle never shows the previous handle's colour.
        /// </summary>
        private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();
        /// <summary>
        /// Each array has one entry per axis, indexed by (int)GizmoAxis, so it must stay the same
        /// length as RingNormals. Dispose walks both arrays with _rings.Length.
        /// </summary>
        private readonly Part[] _rings = { new Part(), new Part(), new Part() };
        private readonly Part[] _arrows = { new Part(), new Part(), new Part() };

        private Material _litMaterial;
        private Material _unlitMaterial;
        /// <summary>
        /// Once a shader fails to load, it is not looked up again, so the warning is logged only
        /// once per renderer.
        /// </summary>
        private bool _litShaderMissing;
        private bool _unlitShaderMissing;

        protected override float ActiveRingScaleMultiplier => 1.12f;
        protected override float ArrowLengthScale => 1.5f;

        public override GizmoStyle Style => GizmoStyle.Solid;

        public override void Dispose()
        {
            DestroyUnityObject(ref _litMaterial);
            DestroyUnityObject(ref _unlitMaterial);

            for (var index = 0; index < _rings.Length; index++)
            {
                DestroyUnityObject(ref _rings[index].Mesh);
                DestroyUnityObject(ref _arrows[index].Mesh);
            }
        }

        protected override bool EnsureResources()
        {
            // Without a material for the current lighting setting, no mesh is created and false is
            // returned.
            if (!EnsureMaterial())
            {
                return false;
            }

            EnsureMeshes(_rings, "MBH_SolidRing");
            EnsureMeshes(_arrows, "MBH_SolidArrow");
            return true;
        }

        protected override void DrawRing(GizmoAxis axis, Matrix4x4 matrix, float ringScale, Color color, bool isActive)
        {
            var part = _rings[(int)axis];
            // The radius is baked in mesh units and the matrix scales it back. For example,
            // ringScale 1.5 bakes 0.03 / 1.5 = 0.02, which draws as 0.03. A change of scale, such
            // as the hover multiplier, forces a rebuild.
            if (UpdateBuildValues(part, RingTubeRadius / ringScale, ResolveBakedLight(part, matrix)))
            {
                SolidGizmoMeshBuilder.RebuildRingMesh(part.Mesh, RingNormals[(int)axis], part.TubeRadius, part.Light);
            }

            if (isActive)
            {
                SetSurface(color, ActiveGlossiness);
            }
            else
            {
                // An idle ring is dimmed, for example (1, 0.2, 0.2) becomes (0.55, 0.11, 0.11).
                // The emission is taken from the dimmed colour as well.
                SetSurface(color * InactiveBrightness, InactiveGlossiness);
            }

            Draw(part, matrix);
        }

        protected override void DrawArrow(GizmoAxis axis, Matrix4x4 matrix, float arrowScale, Color color)
        {
            var part = _arrows[(int)axis];
            // The rod radius is baked in the same way as the ring tube. For example, arrowScale 2
            // bakes 0.013 and draws as 0.026.
            if (UpdateBuildValues(part, ArrowRodRadius / arrowScale, ResolveBakedLight(part, matrix)))
            {
                SolidGizmoMeshBuilder.RebuildArrowMesh(part.Mesh, part.TubeRadius, part.Light);
            }

            SetSurface(color, InactiveGlossiness);
            Draw(part, matrix);
        }

        private static void EnsureMeshes(Part[] parts, string namePrefix)
        {
            for (var index = 0; index < parts.Length; index++)
            {
                var part = parts[index];
                if (part.Mesh)
                {
                    continue;
                }

                part.Mesh = SolidGizmoMeshBuilder.CreateMesh($"{namePrefix}_{(GizmoAxis)index}");
                // A new mesh is empty. The zero radius makes the first UpdateBuildValues see a
                // change for any positive radius, so the mesh is built before it is drawn.
                part.TubeRadius = 0f;
            }
        }

        /// <summary>
        /// Returns false while both the scale and the light are unchanged, so the baked vertices are reused.
        /// </summary>
        private static bool UpdateBuildValues(Part part, float tubeRadius, Vector3 light)
        {
            // The tolerance is on the squared difference, so the light may move by about 0.001
            // before a rebuild.
            if (Mathf.Approximately(tubeRadius, part.TubeRadius) &&
                (light - part.Light).sqrMagnitude < BakedLightTolerance)
            {
                return false;
            }

            part.TubeRadius = tubeRadius;
            part.Light = light;
            return true;
        }

        private static void LogMissingShader(string shaderName)
        {
            Plugin.Log.LogWarning(
                $"[{nameof(SolidGizmoRenderer)}] The shader '{shaderName}' did not load. The Solid gizmo style cannot draw with the current EnableGizmoLighting value.");
        }

        private Vector3 ResolveBakedLight(Part part, Matrix4x4 matrix)
        {
            if (!UseLighting)
            {
                // Row 1 of the matrix gives world up in the mesh's local axes when the scale is
                // uniform. The unlit mesh is rebaked as the handle turns.
                return new Vector3(matrix.m10, matrix.m11, matrix.m12).normalized;
            }

            // With lighting, the stored value is returned, so only a change of radius rebuilds the
            // mesh.
            return part.Light;
        }

        private bool EnsureMaterial()
        {
            if (UseLighting)
            {
                // Only the material for the current setting is created, when it is first needed.
                // Both materials stay alive until Dispose once each has been used.
                return _litMaterial || TryCreateLitMaterial();
            }

            return _unlitMaterial || TryCreateUnlitMaterial();
        }

        /// <summary>
        /// The game's own piece shader, with its rain, snow and value noise turned off.
        /// </summary>
        private bool TryCreateLitMaterial()
        {
            if (_litShaderMissing)
            {
                return false;
            }

            // Jotunn's cache, not Resources.Load: an asset bundle is not a Resources asset, so a plain lookup returns
            // null for it.
            var shader = Jotunn.Managers.PrefabManager.Cache.GetPrefab<Shader>(PieceShaderAssetName);
            if (!shader)
            {
                _litShaderMissing = true;
                // The shader name is logged, not the cache key.
                LogMissingShader("Custom/Piece");
                return false;
            }

            _litMaterial = new Material(shader)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            _litMaterial.SetFloat("_AddRain", 0f);
            _litMaterial.SetFloat("_AddSnow", 0f);

            _litMaterial.SetFloat("_ValueNoise", 0f);
            return true;
        }

        /// <summary>
        /// The EnableGizmoLighting = false path: an unlit material on the stock Hidden/Internal-Colored shader.
        /// </summary>
        private bool TryCreateUnlitMaterial()
        {
            if (_unlitShaderMissing)
            {
                return false;
            }

            var shader = Shader.Find(UnlitShaderName);
            if (!shader)
            {
                _unlitShaderMissing = true;
                LogMissingShader(UnlitShaderName);
                return false;
            }

            _unlitMaterial = new Material(shader)
            {
                hideFlags = HideFlags.HideAndDontSave,
                renderQueue = LateRenderQueue
            };

            // Back faces are culled.
            _unlitMaterial.SetFloat("_Cull", (float)CullMode.Back);
            return true;
        }

        private void SetSurface(Color color, float glossiness)
        {
            // The unlit fallback dims the tint. Alpha is forced to 1, so a translucent handle
            // colour still draws opaque.
            var tint = UseLighting ? color : color * UnlitBrightness;
            tint.a = 1f;

            _propertyBlock.SetColor(ColorPropertyId, tint);
            // The emission uses the colour as passed in, without the unlit dimming. For example,
            // (1, 0, 0) emits (0.2, 0, 0).
            _propertyBlock.SetColor(EmissionColorPropertyId, color * Glow);
            _propertyBlock.SetFloat(GlossinessPropertyId, glossiness);
        }

        private void Draw(Part part, Matrix4x4 matrix)
        {
            var frame = Time.frameCount;

            // The previous matrix for the motion vectors is the one last drawn only if that was the previous frame;
            // otherwise the handle is treated as not having moved.
            var previous = part.LastDrawFrame == frame - 1 ? part.LastDrawMatrix : matrix;
            // The previous matrix must be read before LastDrawMatrix is overwritten.
            part.LastDrawMatrix = matrix;
            part.LastDrawFrame = frame;

            // The material is chosen by UseLighting at draw time, so EnsureResources must already
            // have created the material for that value.
            var parameters = new RenderParams(UseLighting ? _litMaterial : _unlitMaterial)
            {
                matProps = _propertyBlock,
                motionVectorMode = MotionVectorGenerationMode.Object,
                lightProbeUsage = LightProbeUsage.BlendProbes
            };

            Graphics.RenderMesh(parameters, part.Mesh, 0, matrix, previous);
        }

        /// <summary>
        /// One handle: its mesh, and the inputs the mesh last used, so it is only rebuilt when something actually
        /// changed.
        /// </summary>
        private sealed class Part
        {
            public Mesh Mesh;
            public float TubeRadius;
            public Vector3 Light;

            public Matrix4x4 LastDrawMatrix;
            public int LastDrawFrame = -1;
        }
    }
}
