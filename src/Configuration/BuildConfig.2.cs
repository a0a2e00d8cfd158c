using BepInEx.Configuration;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Configuration;

/// <summary>
/// This config section combines precision defaults, gizmo style, grid sizing, and Build Camera light settings.
/// </summary>
public sealed class BuildConfig
{
    /// <summary>
    /// Binds all build-related config sections and assigns them to their respective properties.
    /// </summary>
    public BuildConfig(
        ConfigSection precision,
        ConfigSection gizmo,
        ConfigSection grid,
        ConfigSection buildCamera,
        ConfigSection buildCameraLight,
        ConfigSection buildCameraExtra)
    {
        // Initial precision defaults.
        DefaultStepPreset = precision.Client("DefaultStepPreset", StepPreset.Standard,
            "Step preset selected when build mode loads. Standard matches the built-in Valheim rotation step.");

        // Floating gizmo settings.
        GizmoStyle = gizmo.Client("GizmoStyle", Configuration.GizmoStyle.ProceduralWireframe,
            "Placement and gizmo rendering style. Disabled renders no gizmo.");

        // Each gizmo mode has its own colour entry. The defaults keep placement, repair and
        // dismantle apart at a glance.
        GizmoPlacementColor = gizmo.Client("GizmoPlacementColor", Color.white,
            "Color of the placement gizmo.");

        GizmoRepairColor = gizmo.Client<Color>("GizmoRepairColor", new Color32(110, 210, 255, 255),
            "Color of the repair gizmo.");

        GizmoDismantleColor = gizmo.Client<Color>("GizmoDismantleColor", new Color32(255, 110, 110, 255),
            "Color of the dismantle gizmo.");

        // No acceptable range is given, so BepInEx stores any float here without clamping.
        GizmoLineWidth = gizmo.Client("GizmoLineWidth", 2f,
            "Stroke width in screen pixels of the procedural wireframe bounds lines.");

        // Clamped to 2..1024. For example, 0 becomes 2 and 5000 becomes 1024. The default tests 16
        // corners per snap.
        GizmoVertexSnapCount = gizmo.Client("GizmoVertexSnapCount", 16,
            "Maximum number of nearby piece corners to test during placement corner snap. Higher values can improve accuracy but may reduce performance.",
            new AcceptableValueRange<int>(2, 1024));

        GizmoPreventNativeTerrainSnap = gizmo.Client("GizmoPreventNativeTerrainSnap", true,
            "Prevents Valheim's automatic vertical snapping to terrain or other nearby pieces during normal placement. Free-floating pieces now stay exactly where you put them even if terrain is close below.");

        // Piece grid overlay.
        GridStyle = grid.Client("GridStyle", Configuration.GridStyle.Wireframe,
            "Rendering style for terrain and piece grids.");

        // An alpha of 191 out of 255 is about 0.75, the 75% the description states.
        GridTerrainColor = grid.Client<Color>("GridTerrainColor", new Color32(255, 255, 255, 191),
            "Color of the terrain grid. White is 75% alpha by default.");

        GridFlatColor = grid.Client<Color>("GridFlatColor", new Color32(240, 128, 240, 191),
            "Color of the flat-surface piece grid. Magenta is 75% alpha by default.");

        // Clamped to 0.5..4 m. One value drives both snapping and rendering, so the overlay always
        // matches the snap spacing.
        GridSnapSize = grid.Client("GridSnapSize", 1f,
            "Grid spacing for both snap and render in meters.",
            new AcceptableValueRange<float>(0.5f, 4f));

        // Lines run from -16 to +16 around the snap position. At 1 m spacing that is 2 × 16 + 1 =
        // 33 lines per axis, the 33×33 overlay described.
        GridRenderRadius = grid.Client("GridRenderRadius", 16f,
            "Grid radius from the snap position when surrounding-grid rendering is off. With default settings, 16 means a 33×33 overlay.",
            new AcceptableValueRange<float>(1f, 256f));

        // 0.02 m is 20 mm. The range allows 2 mm to 200 mm.
        GridLineThickness = grid.Client("GridLineThickness", 0.02f,
            "Thickness of the rendered grid lines in meters. Default is 0.02 meters (20 millimeters).",
            new AcceptableValueRange<float>(0.002f, 0.2f));

        // Build Camera controls.
        DefaultBuildCameraFocusOnCursor = buildCamera.Client("DefaultBuildCameraFocusOnCursor", false,
            "When true, the Build Camera focuses on the hovered piece as you move. When false, it focuses only on the build click.");

        // At 0.05 s, focus updates at most 20 times a second. The range allows 0, the lower bound.
        BuildCameraFocusCursorInterval = buildCamera.Client("BuildCameraFocusCursorInterval", 0.05f,
            "Seconds between Build Camera focus updates while FocusOnCursor is enabled.",
            new AcceptableValueRange<float>(0f, 1f));

        // Clamped to 0..90 degrees below level. The 45 degree default is halfway to straight down.
        BuildCameraPitchLimit = buildCamera.Client("BuildCameraPitchLimit", 45f,
            "Maximum downward pitch in degrees from level. 0 allows only straight ahead. 90 allows straight down. The default of 45 prevents flying upside down.",
            new AcceptableValueRange<float>(0f, 90f));

        BuildCameraReflectionProbes = buildCamera.Client("BuildCameraReflectionProbes", false,
            "Enables or disables reflection probes on Build Camera objects, including the camera, lantern light, and any equipment carried in the camera's hand.");

        // Build Camera spotlight.
        BuildCameraLight = buildCameraLight.Client("BuildCameraLight", true,
            "Enables or disables the Build Camera lantern spotlight.");

        BuildCameraLightIntensity = buildCameraLight.Client("BuildCameraLightIntensity", 50f,
            "Intensity of the Build Camera spotlight.",
            new AcceptableValueRange<float>(0f, 5000f));

        // Clamped to 1..500 m, so the spotlight range is never zero.
        BuildCameraLightRange = buildCameraLight.Client("BuildCameraLightRange", 100f,
            "Maximum range of the Build Camera spotlight in meters.",
            new AcceptableValueRange<float>(1f, 500f));

        // The range tops out at 180, which the description pairs with the widest beam.
        BuildCameraLightSpotAngle = buildCameraLight.Client("BuildCameraLightSpotAngle", 90f,
            "Beam cone angle in degrees of the Build Camera spotlight. For example, 90 creates a quarter-sphere beam.",
            new AcceptableValueRange<float>(1f, 180f));

        BuildCameraLightColor = buildCameraLight.Client<Color>("BuildCameraLightColor", new Color32(255, 244, 214, 255),
            "Color of the Build Camera spotlight.");

        BuildCameraLightDistanceClouds = buildCameraLight.Client("BuildCameraLightDistanceClouds", false,
            "Clears native distance clouds around the BuildCamera during camera mode without applying visor glow effects.");

        // Fog and item pickup.
        BuildCameraExtraMistClearing = buildCameraExtra.Client("BuildCameraExtraMistClearing", false,
            "Additionally clears distant mist around the Build Camera during build camera and placement modes, but only when the camera is not inside an abandoned mines or tunnel environment.");

        // The three strength bands default to 0, 1 and 2, from above ground to below ground. All
        // share the 0 to 2 scale.
        BuildCameraExtraMistClearingStrengthAboveGround = buildCameraExtra.Client("BuildCameraExtraMistClearingStrengthAboveGround", 0f,
            "Clearing strength above ground (1.5+ meters). Higher values clear more mist and distance clouds.",
            new AcceptableValueRange<float>(0f, 2f));

        BuildCameraExtraMistClearingStrengthBelowGround = buildCameraExtra.Client("BuildCameraExtraMistClearingStrengthBelowGround", 1f,
            "Clearing strength near ground level (0 to 1.5 meters). Higher values clear more mist and distance clouds.",
            new AcceptableValueRange<float>(0f, 2f));

        BuildCameraExtraMistClearingStrengthBelowZero = buildCameraExtra.Client("BuildCameraExtraMistClearingStrengthBelowZero", 2f,
            "Clearing strength below ground (0 to -100 meters). Higher values clear more mist and distance clouds. If unexpected results occur, revert this value to default and adjust other settings.",
            new AcceptableValueRange<float>(0f, 2f));

        // The entry holds a 0 to 2 value with a default of 1, not a distance in meters.
        BuildCameraExtraMistClearingDistance = buildCameraExtra.Client("BuildCameraExtraMistClearingDistance", 1f,
            "Maximum mist range (85 to 100+ meters) measured from the camera. Higher values extend the clear area. Maximum range is 500 meters. ",
            new AcceptableValueRange<float>(0f, 2f));

        BuildCameraExtraMistClearingInWater = buildCameraExtra.Client("BuildCameraExtraMistClearingInWater", false,
            "Also applies the mist clearing settings above while the camera is submerged.");

        BuildCameraExtraMistClearingRestrictToCurrentBiome = buildCameraExtra.Client("BuildCameraExtraMistClearingRestrictToCurrentBiome", false,
            "Clears mist only outside abandoned mines or tunnel environments. Normally, clearing effects may also apply to biomes underground in lava areas.");

        BuildCameraExtraMistClearingPostProcessing = buildCameraExtra.Client("BuildCameraExtraMistClearingPostProcessing", false,
            "Applies a mist-clearing post-processing effect but only when distance clouds are visible (i.e. in the overworld). If unexpected results occur, revert this value to default and adjust other settings.");

        BuildCameraAutoPickupItems = buildCameraExtra.Client("BuildCameraAutoPickupItems", false,
            "Automatically picks up nearby dropped items within range while the cursor is inside the Valheim window.");
    }

    // Initial precision, gizmo, grid, and camera.
    public ConfigEntry<StepPreset> DefaultStepPreset { get; }
    /// <summary>
    /// These properties share their enum types' names, so the constructor writes
    /// Configuration.GizmoStyle and Configuration.GridStyle to reach the types.
    /// </summary>
    public ConfigEntry<GizmoStyle> GizmoStyle { get; }
    public ConfigEntry<Color> GizmoPlacementColor { get; }
    public ConfigEntry<Color> GizmoRepairColor { get; }
    public ConfigEntry<Color> GizmoDismantleColor { get; }
    public ConfigEntry<float> GizmoLineWidth { get; }
    public ConfigEntry<int> GizmoVertexSnapCount { get; }
    public ConfigEntry<bool> GizmoPreventNativeTerrainSnap { get; }
    public ConfigEntry<GridStyle> GridStyle { get; }
    public ConfigEntry<Color> GridTerrainColor { get; }
    public ConfigEntry<Color> GridFlatColor { get; }
    public ConfigEntry<float> GridSnapSize { get; }
    public ConfigEntry<float> GridRenderRadius { get; }
    public ConfigEntry<float> GridLineThickness { get; }
    public ConfigEntry<bool> DefaultBuildCameraFocusOnCursor { get; }
    public ConfigEntry<float> BuildCameraFocusCursorInterval { get; }
    public ConfigEntry<float> BuildCameraPitchLimit { get; }
    public ConfigEntry<bool> BuildCameraReflectionProbes { get; }

    // Build Camera spotlight.
    public ConfigEntry<bool> BuildCameraLight { get; }
    public ConfigEntry<float> BuildCameraLightIntensity { get; }
    public ConfigEntry<float> BuildCameraLightRange { get; }
    public ConfigEntry<float> BuildCameraLightSpotAngle { get; }
    public ConfigEntry<Color> BuildCameraLightColor { get; }

    // Build Camera distance cloud clearing.
    public ConfigEntry<bool> BuildCameraLightDistanceClouds { get; }

    // Build Camera extra effects.
    public ConfigEntry<bool> BuildCameraExtraMistClearing { get; }
    public ConfigEntry<float> BuildCameraExtraMistClearingStrengthAboveGround { get; }
    public ConfigEntry<float> BuildCameraExtraMistClearingStrengthBelowGround { get; }
    public ConfigEntry<float> BuildCameraExtraMistClearingStrengthBelowZero { get; }
    public ConfigEntry<float> BuildCameraExtraMistClearingDistance { get; }
    public ConfigEntry<bool> BuildCameraExtraMistClearingInWater { get; }
    public ConfigEntry<bool> BuildCameraExtraMistClearingRestrictToCurrentBiome { get; }
    public ConfigEntry<bool> BuildCameraExtraMistClearingPostProcessing { get; }
    public ConfigEntry<bool> BuildCameraAutoPickupItems { get; }
}
