/*
 * Binds every Build-related setting into six caller-supplied configuration sections and exposes
 * each one as a get-only ConfigEntry property. The constructor binds in a fixed order, and
 * ConfigSection writes entries to the file in that order, so moving a line moves the setting in
 * the file. Each entry goes through the section's Client, Conditional or Synced helper. The
 * helpers differ only in the mode and flag they hand to ModConfig.ConfigSync, so changing the
 * helper changes the registration but not the key, default or range. Other code, such as
 * BuildCameraRig, reads Value or subscribes to SettingChanged on these entries.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Extensions;
using UnityEngine;

namespace QuaraVel.Configuration
{
    // Build settings and the Build Camera. Client entries are per-user presentation
    // and local camera state; synced entries control shared placement and server
    // checks and are enforced for every connected user.
    public sealed class BuildConfig
    {
        /// <summary>
        /// Every helper call here also registers the entry with ModConfig.ConfigSync, so that
        /// object must already exist when this constructor runs. Which section a setting is bound
        /// through decides the group it appears under in the file.
        /// </summary>
        public BuildConfig(ConfigSection precision, ConfigSection gizmo, ConfigSection grid, ConfigSection camera, ConfigSection cameraLight, ConfigSection cameraExtras)
        {
            // Precision Mode.
            EnablePrecisionModeByDefault = precision.Conditional("EnablePrecisionModeByDefault", true, "Enables Precision Mode at login and after respawn.");
            EnableRoofModeByDefault = precision.Conditional("EnableRoofModeByDefault", false, "Aligns rotation and nudge axes along 45-degree corner roof slopes at login, after respawn, and on Reset Build Settings.");
            // The enum default is SideBySide, and BepInEx stores enum entries by member name, so a
            // saved value follows the PrecisionCopyMode member names.
            PrecisionCopyBehavior = precision.Conditional("PrecisionCopyBehavior", PrecisionCopyMode.SideBySide, "Sets how base game Copy Piece and the sample keys operate while Precision Mode is on (SideBySide = keep both, OverrideNative = base game copy also copies full rotation, DisableNative = sample keys only, DisableCustom = base game copy only).");
            // Each of the five rotation presets has its own range. AcceptableValueRange clamps
            // out-of-range values, so a Coarse value of 120 becomes 90. The ranges overlap and are
            // checked independently, so Fine (up to 15) may end up larger than Standard (down to
            // 5). With the defaults, Standard 22.5 splits a full turn into 360 / 22.5 = 16 steps,
            // and Coarse 45 splits it into 8.
            RotationStepUltraFine = precision.Conditional("RotationStepUltraFine", 1f, "Rotation step in degrees when the UltraFine step preset is active. Rounds to the nearest 0.5 degrees to match the world save.", new AcceptableValueRange<float>(0.5f, 5f));
            RotationStepExtraFine = precision.Conditional("RotationStepExtraFine", 2.5f, "Rotation step in degrees when the ExtraFine step preset is active. Rounds to the nearest 0.5 degrees to match the world save.", new AcceptableValueRange<float>(0.5f, 10f));
            RotationStepFine = precision.Conditional("RotationStepFine", 7.5f, "Rotation step in degrees when the Fine step preset is active. Rounds to the nearest 0.5 degrees to match the world save.", new AcceptableValueRange<float>(1f, 15f));
            RotationStepStandard = precision.Conditional("RotationStepStandard", 22.5f, "Rotation step in degrees when the Standard step preset is active. Rounds to the nearest 0.5 degrees to match the world save.", new AcceptableValueRange<float>(5f, 45f));
            RotationStepCoarse = precision.Conditional("RotationStepCoarse", 45f, "Rotation step in degrees when the Coarse step preset is active. Rounds to the nearest 0.5 degrees to match the world save.", new AcceptableValueRange<float>(15f, 90f));
            // The translation presets mirror the rotation ones in meters. Each default is at least
            // double the one below it (0.02, 0.05, 0.125, 0.25, 1), so one default Coarse nudge
            // equals 50 UltraFine nudges.
            TranslationStepUltraFine = precision.Conditional("TranslationStepUltraFine", 0.02f, "Nudge step in meters when the UltraFine step preset is active.", new AcceptableValueRange<float>(0.005f, 0.1f));
            TranslationStepExtraFine = precision.Conditional("TranslationStepExtraFine", 0.05f, "Nudge step in meters when the ExtraFine step preset is active.", new AcceptableValueRange<float>(0.01f, 0.2f));
            TranslationStepFine = precision.Conditional("TranslationStepFine", 0.125f, "Nudge step in meters when the Fine step preset is active.", new AcceptableValueRange<float>(0.02f, 0.5f));
            TranslationStepStandard = precision.Conditional("TranslationStepStandard", 0.25f, "Nudge step in meters when the Standard step preset is active.", new AcceptableValueRange<float>(0.05f, 1f));
            TranslationStepCoarse = precision.Conditional("TranslationStepCoarse", 1f, "Nudge step in meters when the Coarse step preset is active.", new AcceptableValueRange<float>(0.25f, 5f));
            // Color32 bytes become Color floats by dividing by 255, so this pink is stored as
            // about (1, 0.41, 0.71, 1). It is a Client entry, unlike the Conditional step sizes
            // bound before it.
            EditHighlightColor = precision.Client("EditHighlightColor", (Color)new Color32(255, 105, 180, 255), "Highlight color of the piece in an in-place edit. An invalid placement shows red.");

            // The 3D gizmo. Ring and arrow alpha is part of each Color value.
            GizmoRendererStyle = gizmo.Client("GizmoRendererStyle", GizmoStyle.Solid, "Visual style for the rotation gizmo (set to Disabled to hide the gizmo).");
            // The multiplier range of 0.25 to 4 means a quarter to four times the base gizmo size.
            GizmoScale = gizmo.Client("GizmoScale", 1f, "Size multiplier for the rotation gizmo.", new AcceptableValueRange<float>(0.25f, 4f));
            EnableGizmoLighting = gizmo.Client("EnableGizmoLighting", true, "Lights the rotation gizmo with world light, shadows, and fog. Disable to use fixed shading from overhead that the world does not change. Applies only to solid gizmo styles.");
            // The three ring colors default to alpha 255, which is 1.0. The three arrow colors
            // below use 217, which is about 0.85, so the arrows start slightly translucent.
            GizmoPitchRingColor = gizmo.Client("GizmoPitchRingColor", (Color)new Color32(245, 26, 26, 255), "Color and opacity of the Pitch rotation ring on the 3D gizmo. The Precision panel shows the Pitch axis symbol in the same color.");
            GizmoYawRingColor = gizmo.Client("GizmoYawRingColor", (Color)new Color32(0, 180, 0, 255), "Color and opacity of the Yaw rotation ring on the 3D gizmo. The Precision panel shows the Yaw axis symbol in the same color.");
            GizmoRollRingColor = gizmo.Client("GizmoRollRingColor", (Color)new Color32(26, 26, 204, 255), "Color and opacity of the Roll rotation ring on the 3D gizmo. The Precision panel shows the Roll axis symbol in the same color.");
            GizmoRightArrowColor = gizmo.Client("GizmoRightArrowColor", (Color)new Color32(207, 0, 191, 217), "Color and opacity of the Right direction arrow on the 3D gizmo. The Precision panel shows the left and right nudge symbols in the same color.");
            GizmoUpArrowColor = gizmo.Client("GizmoUpArrowColor", (Color)new Color32(222, 102, 0, 217), "Color and opacity of the Up direction arrow on the 3D gizmo. The Precision panel shows the up and down nudge symbols in the same color.");
            GizmoForwardArrowColor = gizmo.Client("GizmoForwardArrowColor", (Color)new Color32(0, 191, 191, 217), "Color and opacity of the Forward direction arrow on the 3D gizmo. The Precision panel shows the forward and backward nudge symbols in the same color.");
            // All<Color>() returns the section's live list of Color entries, not a copy. Here that
            // is the six ring and arrow colors in bind order: pitch, yaw, roll, right, up,
            // forward. Any Color entry bound to the gizmo section later would also appear in it.
            GizmoColors = gizmo.All<Color>();

            // The grid overlay.
            DefaultGridSize = grid.Conditional("DefaultGridSize", 1f, "Starting grid cell size in meters.", new AcceptableValueList<float>(0.5f, 1f, 2f, 4f));
            // DefaultGridSize, bound above, is the only entry using AcceptableValueList, which
            // restricts it to 0.5, 1, 2 or 4 m instead of a continuous range. The size and
            // vertical snapping are Conditional, while the overlay appearance entries that follow
            // are Client.
            SnapVerticalToGrid = grid.Conditional("SnapVerticalToGrid", false, "Snaps piece height to the grid. Furniture, ground, and water pieces keep their height. Disable to keep the base game placement height.");
            GridOverlayRadius = grid.Client("GridOverlayRadius", 14f, "Display radius in meters around the active focus point for the grid overlay.", new AcceptableValueRange<float>(4f, 64f));
            TerrainGridHeight = grid.Client("TerrainGridHeight", 0.25f, "Height in meters above the ground for the terrain-following grid overlay.", new AcceptableValueRange<float>(0.04f, 1f));
            // The World and Local flat heights accept -1 to 5 m, so a flat overlay can sit below
            // its reference point. The terrain-following height has a minimum of 0.04 m, so it
            // always stays above the ground.
            WorldFlatGridHeight = grid.Client("WorldFlatGridHeight", 0.15f, "Vertical offset in meters from the player for the flat World grid overlay.", new AcceptableValueRange<float>(-1f, 5f));
            LocalFlatGridHeight = grid.Client("LocalFlatGridHeight", 0f, "Vertical offset in meters from the anchored piece for the flat Local grid overlay.", new AcceptableValueRange<float>(-1f, 5f));
            // Alpha 178 converts to 178 / 255, about 0.70, so both grid colors start about 70
            // percent opaque.
            WorldGridColor = grid.Client("WorldGridColor", (Color)new Color32(0, 255, 255, 178), "Color and opacity of the World grid overlay.");
            LocalGridColor = grid.Client("LocalGridColor", (Color)new Color32(255, 0, 255, 178), "Color and opacity of the Local grid overlay.");
            GridOverlayStyle = grid.Client("GridOverlayStyle", GridStyle.Ribbon, "Render style of the grid overlay. Wireframe draws thin lines with a constant width on the screen and has a lower performance cost. Ribbon draws flat lines with a width in meters.");
            // The three Ribbon widths share the 0.01 to 0.25 m range and are checked
            // independently. Their defaults rise from minor 0.025 to major 0.05 to origin 0.075 m.
            RibbonGridMinorWidth = grid.Client("RibbonGridMinorWidth", 0.025f, "Width in meters of the standard grid lines. Applies only to the Ribbon grid style.", new AcceptableValueRange<float>(0.01f, 0.25f));
            RibbonGridMajorWidth = grid.Client("RibbonGridMajorWidth", 0.05f, "Width in meters of every fourth grid line. Applies only to the Ribbon grid style.", new AcceptableValueRange<float>(0.01f, 0.25f));
            RibbonGridOriginWidth = grid.Client("RibbonGridOriginWidth", 0.075f, "Width in meters of the two lines that cross at the grid origin. The World grid origin is world X 0, Z 0. The Local grid origin is the anchored piece. Applies only to the Ribbon grid style.", new AcceptableValueRange<float>(0.01f, 0.25f));

            // Build Camera movement and look.
            BuildCameraMoveSpeed = camera.Conditional("BuildCameraMoveSpeed", 10f, "Standard movement speed in meters per second for the Build Camera.", new AcceptableValueRange<float>(1f, 100f));
            // The run speed (2 to 200) is bounded separately from the standard speed (1 to 100),
            // and nothing here compares the two.
            BuildCameraFastMoveSpeed = camera.Conditional("BuildCameraFastMoveSpeed", 25f, "Fast movement speed in meters per second while holding the Run key in the Build Camera.", new AcceptableValueRange<float>(2f, 200f));
            BuildCameraSmoothTime = camera.Client("BuildCameraSmoothTime", 0.12f, "Smoothing time in seconds for Build Camera movement acceleration and stopping.", new AcceptableValueRange<float>(0.01f, 1f));
            BuildCameraLookSensitivity = camera.Client("BuildCameraLookSensitivity", 2f, "Mouse look sensitivity multiplier for the Build Camera.", new AcceptableValueRange<float>(0.1f, 10f));
            BuildCameraLookSmoothTime = camera.Client("BuildCameraLookSmoothTime", 0.05f, "Smoothing time in seconds for Build Camera mouse look.", new AcceptableValueRange<float>(0.01f, 0.5f));
            // The camera block mixes all three helpers. The tether radius, collision flag and
            // reach are Synced, the two speeds are Conditional, and the smoothing and look values
            // are Client.
            BuildCameraTetherRadius = camera.Synced("BuildCameraTetherRadius", 50f, "Maximum distance in meters the Build Camera can move from the player.", new AcceptableValueRange<float>(10f, 200f));
            BuildCameraIgnoreCollision = camera.Synced("BuildCameraIgnoreCollision", false, "Lets the Build Camera pass through build pieces and trees. Terrain and rocks still block the camera.");
            // The upper bound equals the default of 50, so this setting can only be lowered.
            MaxBuildReachDistance = camera.Synced("MaxBuildReachDistance", 50f, "Maximum reach in meters for extended player reach, in-place edit targeting, piece sampling, and hovered piece info. Build Camera reach is the base game 50m raycast.", new AcceptableValueRange<float>(10f, 50f));

            // Build camera light.
            EnableCameraLight = cameraLight.Conditional("EnableCameraLight", true, "Enables the spotlight attached to the Build Camera.");
            // BuildCameraRig subscribes to all five light entries and copies them onto its
            // spotlight on the next UpdateRig call after any of them changes.
            CameraLightColor = cameraLight.Conditional("CameraLightColor", UnityEngine.Color.white, "Color of the Build Camera spotlight.");
            CameraLightIntensity = cameraLight.Conditional("CameraLightIntensity", 1.5f, "Brightness of the Build Camera spotlight.", new AcceptableValueRange<float>(0.1f, 10f));
            CameraLightRange = cameraLight.Conditional("CameraLightRange", 30f, "Maximum range in meters of the Build Camera spotlight.", new AcceptableValueRange<float>(5f, 100f));
            // The value goes to Light.spotAngle, which is the full cone angle rather than the half
            // angle.
            CameraLightSpotAngle = cameraLight.Conditional("CameraLightSpotAngle", 90f, "Cone angle in degrees of the Build Camera spotlight.", new AcceptableValueRange<float>(30f, 160f));

            // Mist clearing, item pickup, and the private-area check.
            EnableCameraDemister = cameraExtras.Synced("EnableCameraDemister", true, "Clears Mistlands mist around the Build Camera.");
            // Every mist and pickup entry is Synced. BuildCameraRig reads EnableCameraDemister and
            // RequireWisplightForDemister on every UpdateRig call, and applies
            // CameraDemisterRadius as the force field's endRange when settings are dirty.
            RequireWisplightForDemister = cameraExtras.Synced("RequireWisplightForDemister", true, "Requires an active Wisplight effect on the player before the Build Camera clears mist.");
            CameraDemisterRadius = cameraExtras.Synced("CameraDemisterRadius", 15f, "Mist-clearing radius in meters around the Build Camera (base game Wisplight radius is 15).", new AcceptableValueRange<float>(5f, 60f));
            EnableAutoPickup = cameraExtras.Synced("EnableAutoPickup", true, "Collects nearby dropped items around the Build Camera into the player inventory.");
            RequireComfortForAutoPickup = cameraExtras.Synced("RequireComfortForAutoPickup", true, "Requires an active Resting (Comfort) effect on the player before Build Camera auto-pickup collects items.");
            AutoPickupRadius = cameraExtras.Synced("AutoPickupRadius", 5f, "Item pickup radius in meters around the Build Camera.", new AcceptableValueRange<float>(1f, 20f));
            EnforcePrivateAreaCheck = cameraExtras.Synced("EnforcePrivateAreaCheck", true, "Requires ward access at the item position before Build Camera auto-pickup collects an item.");
        }

        #region Precision Mode

        /// <summary>
        /// Each property has no setter and is assigned once in the constructor, so every reader
        /// shares the same entry object and sees changes through its Value.
        /// </summary>
        public ConfigEntry<bool> EnablePrecisionModeByDefault { get; }
        public ConfigEntry<bool> EnableRoofModeByDefault { get; }
        public ConfigEntry<PrecisionCopyMode> PrecisionCopyBehavior { get; }
        public ConfigEntry<float> RotationStepUltraFine { get; }
        public ConfigEntry<float> RotationStepExtraFine { get; }
        public ConfigEntry<float> RotationStepFine { get; }
        public ConfigEntry<float> RotationStepStandard { get; }
        public ConfigEntry<float> RotationStepCoarse { get; }
        public ConfigEntry<float> TranslationStepUltraFine { get; }
        public ConfigEntry<float> TranslationStepExtraFine { get; }
        public ConfigEntry<float> TranslationStepFine { get; }
        public ConfigEntry<float> TranslationStepStandard { get; }
        public ConfigEntry<float> TranslationStepCoarse { get; }
        public ConfigEntry<Color> EditHighlightColor { get; }

        #endregion

        #region Rotation Gizmo

        public ConfigEntry<GizmoStyle> GizmoRendererStyle { get; }
        public ConfigEntry<float> GizmoScale { get; }
        public ConfigEntry<bool> EnableGizmoLighting { get; }
        public ConfigEntry<Color> GizmoPitchRingColor { get; }
        public ConfigEntry<Color> GizmoYawRingColor { get; }
        public ConfigEntry<Color> GizmoRollRingColor { get; }
        public ConfigEntry<Color> GizmoRightArrowColor { get; }
        public ConfigEntry<Color> GizmoUpArrowColor { get; }
        public ConfigEntry<Color> GizmoForwardArrowColor { get; }
        /// <summary>
        /// Typed as IReadOnlyList over the section's internal List, so callers cannot add through
        /// it. Entries bound to the gizmo section later still show up in it.
        /// </summary>
        public IReadOnlyList<ConfigEntry<Color>> GizmoColors { get; }

        #endregion

        #region Grid Overlay

        public ConfigEntry<float> DefaultGridSize { get; }
        public ConfigEntry<bool> SnapVerticalToGrid { get; }
        public ConfigEntry<float> GridOverlayRadius { get; }
        public ConfigEntry<float> TerrainGridHeight { get; }
        public ConfigEntry<float> WorldFlatGridHeight { get; }
        public ConfigEntry<float> LocalFlatGridHeight { get; }
        public ConfigEntry<Color> WorldGridColor { get; }
        public ConfigEntry<Color> LocalGridColor { get; }
        public ConfigEntry<GridStyle> GridOverlayStyle { get; }
        public ConfigEntry<float> RibbonGridMinorWidth { get; }
        public ConfigEntry<float> RibbonGridMajorWidth { get; }
        public ConfigEntry<float> RibbonGridOriginWidth { get; }

        #endregion

        #region Build Camera

        public ConfigEntry<float> BuildCameraMoveSpeed { get; }
        public ConfigEntry<float> BuildCameraFastMoveSpeed { get; }
        public ConfigEntry<float> BuildCameraSmoothTime { get; }
        public ConfigEntry<float> BuildCameraLookSensitivity { get; }
        public ConfigEntry<float> BuildCameraLookSmoothTime { get; }
        public ConfigEntry<float> BuildCameraTetherRadius { get; }
        public ConfigEntry<bool> BuildCameraIgnoreCollision { get; }
        public ConfigEntry<float> MaxBuildReachDistance { get; }

        // Build camera light.
        public ConfigEntry<bool> EnableCameraLight { get; }
        public ConfigEntry<Color> CameraLightColor { get; }
        public ConfigEntry<float> CameraLightIntensity { get; }
        public ConfigEntry<float> CameraLightRange { get; }
        public ConfigEntry<float> CameraLightSpotAngle { get; }

        // Mist clearing, item pickup, and the private area check.
        public ConfigEntry<bool> EnableCameraDemister { get; }
        public ConfigEntry<bool> RequireWisplightForDemister { get; }
        public ConfigEntry<float> CameraDemisterRadius { get; }
        public ConfigEntry<bool> EnableAutoPickup { get; }
        public ConfigEntry<bool> RequireComfortForAutoPickup { get; }
        public ConfigEntry<float> AutoPickupRadius { get; }
        public ConfigEntry<bool> EnforcePrivateAreaCheck { get; }

        #endregion
    }
}
