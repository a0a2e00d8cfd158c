/*
 * Wireframe renderer for the gizmo base class. EnsureResources lazily creates three ring line
 * meshes, one per axis normal, plus an arrow mesh and an unlit vertex-colour material. DrawRing
 * and DrawArrow queue those meshes with Graphics.DrawMesh, setting the colour through a reused
 * property block. Dispose destroys these objects, and EnsureResources recreates any that are
 * missing.
 */
using QuaraVel.Configuration;
using UnityEngine;
using UnityEngine.Rendering;

namespace QuaraVel.Core.Visuals.Gizmo.Themes.Wireframe;

/// <summary>
///     Draws gizmos as rings with a knob and ticks and a pyramid-tipped arrow, using cached
///     line meshes and an unlit vertex-colour DrawMesh material on the transparent queue.
/// </summary>
public sealed class WireframeGizmoRenderer : GizmoRendererBase
{
    private const float ActiveRingAlpha = 0.95f;
    private const float InactiveRingAlpha = 0.45f;

    private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");

    /// <summary>
    /// One block serves every draw, with its colour set right before each DrawMesh call.
    /// </summary>
    private readonly MaterialPropertyBlock _propertyBlock = new();
    private Mesh? _arrowMesh;

    private Material? _material;
    private Mesh? _xRingMesh;
    private Mesh? _yRingMesh;
    private Mesh? _zRingMesh;

    public override GizmoStyle Style => GizmoStyle.ProceduralWireframe;
    protected override float ActiveRingScaleMultiplier => 1.12f;
    protected override float ArrowLengthScale => 1.35f;

    public override void Dispose()
    {
        DestroyUnityObject(ref _material);
        DestroyUnityObject(ref _xRingMesh);
        DestroyUnityObject(ref _yRingMesh);
        DestroyUnityObject(ref _zRingMesh);
        DestroyUnityObject(ref _arrowMesh);
    }

    protected override bool EnsureResources()
    {
        // Unity's null check also catches meshes destroyed elsewhere, so they get rebuilt.
        if (!_xRingMesh) _xRingMesh = WireframeGizmoMeshBuilder.CreateUnitRingMesh(Vector3.right);
        if (!_yRingMesh) _yRingMesh = WireframeGizmoMeshBuilder.CreateUnitRingMesh(Vector3.up);
        if (!_zRingMesh) _zRingMesh = WireframeGizmoMeshBuilder.CreateUnitRingMesh(Vector3.forward);
        if (!_arrowMesh) _arrowMesh = WireframeGizmoMeshBuilder.CreateUnitArrowMesh();

        if (!_material)
        {
            var shader = OverlayShaderUtils.FindUnlitVertexColorShader();
            // Without the shader this returns false and creates no material, though any meshes
            // built above are kept.
            if (!shader) return false;

            // Queue 3101 draws after objects at Unity's default Transparent queue of 3000.
            _material = new Material(shader) { renderQueue = 3101 };
            _material.hideFlags = HideFlags.HideAndDontSave;
        }

        return true;
    }

    protected override void DrawRing(GizmoAxis axis, Matrix4x4 matrix, float ringScale,
        Color color, bool isActive)
    {
        var mesh = axis switch
        {
            GizmoAxis.X => _xRingMesh!,
            GizmoAxis.Y => _yRingMesh!,
            _ => _zRingMesh!
        };

        // For example, an incoming alpha of 1 becomes 0.95 for the active ring and 0.45 for the
        // others.
        color.a *= isActive ? ActiveRingAlpha : InactiveRingAlpha;
        _propertyBlock.SetColor(ColorPropertyId, color);
        // Layer 0, a null camera so every camera draws it, and submesh 0.
        Graphics.DrawMesh(mesh, matrix, _material!, 0, null, 0, _propertyBlock);
    }

    protected override void DrawArrow(GizmoAxis axis, Matrix4x4 matrix, float arrowScale, Color color)
    {
        // The arrow keeps the incoming colour with its alpha unchanged.
        _propertyBlock.SetColor(ColorPropertyId, color);
        Graphics.DrawMesh(_arrowMesh!, matrix, _material!, 0, null, 0, _propertyBlock);
    }
}
