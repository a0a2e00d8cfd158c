/*
 * Holds process-wide build-mode state as static properties that only this class can set. This
 * covers the placement edit state (normal, ghost frozen, in-place edit), rotation and translation
 * frames, the active axis, the step preset and multiplier, grid settings, and flags for the hammer
 * session, build camera and roof mode. Other code reads the properties and calls the mutators,
 * many of which log under debug and post a HUD line. Initialize applies config defaults and
 * attaches the grid-size setting listener; Cleanup detaches it. EndHammerSession clears session
 * and edit state, and ResetBuildSettings restores frames, latches, grid and the multiplier.
 * SetPrecisionModeActive applies a config master switch and raises PrecisionModeChanged only on a
 * real change.
 */
using QuaraVel.Configuration;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.State
{
    /// <summary>
    /// Central state for build-mode toggles, edit states, step presets and grid settings.
    /// </summary>
    public static class BuildStateManager
    {
        public static PlacementEditState EditState { get; private set; } = PlacementEditState.Normal;
        public static RotationFrame ActiveRotationFrame { get; private set; } = RotationFrame.World;
        public static TranslationFrame ActiveTranslationFrame { get; private set; } = TranslationFrame.Local;
        public static RotationAxis ActiveAxis { get; private set; } = RotationAxis.Yaw;
        public static StepPreset ActiveStepPreset { get; private set; } = StepPreset.Fine;
        /// <summary>
        /// Starts as true until Initialize applies the configured default through
        /// SetPrecisionModeActive.
        /// </summary>
        public static bool IsPrecisionModeActive { get; private set; } = true;
        public static GridFrame ActiveGridFrame { get; private set; } = GridFrame.World;
        public static GridSurface ActiveGridSurface { get; private set; } = GridSurface.Terrain;
        public static Quaternion LocalGridRotation { get; private set; } = Quaternion.identity;
        public static float GridCellSize { get; private set; } = 1.0f;
        public static float StepMultiplier { get; private set; } = 1.0f;
        public static Quaternion EditedPieceOriginalRotation { get; private set; } = Quaternion.identity;

        public static bool IsHammerSessionActive { get; private set; } = false;
        public static bool IsBuildCameraActive { get; private set; } = false;
        public static bool IsRoofModeActive { get; private set; } = false;
        public static bool IsTerrainOpTarget { get; private set; } = false;
        public static bool IsCornerRoofTarget { get; private set; } = false;
        public static bool IsGridSnapActive { get; private set; } = false;
        public static bool IsGridOverlayVisible { get; private set; } = false;
        public static Vector3 LocalGridOrigin { get; private set; } = Vector3.zero;
        public static Vector3 FrozenGhostPosition { get; private set; } = Vector3.zero;
        public static Vector3 FrozenGhostOriginalPosition { get; private set; } = Vector3.zero;
        public static Piece EditedPiece { get; private set; } = null;
        public static Vector3 EditedPiecePosition { get; private set; } = Vector3.zero;
        public static Vector3 EditedPieceOriginalPosition { get; private set; } = Vector3.zero;

        /// <summary>
        /// True while the build camera is on or while any edit state other than Normal is active.
        /// </summary>
        public static bool HasActiveSpecialMode => IsBuildCameraActive || EditState != PlacementEditState.Normal;
        /// <summary>
        /// Roof mode applies only when the user has it on, the target is classified as a corner
        /// roof, and the target is not a terrain operation.
        /// </summary>
        public static bool IsRoofModeEffective => IsRoofModeActive && IsCornerRoofTarget && !IsTerrainOpTarget;
        /// <summary>
        /// A terrain-op ghost applies only when no piece is held for in-place editing.
        /// </summary>
        public static bool IsTerrainOpGhostActive => EditedPiece == null && IsTerrainOpTarget;

        /// <summary>
        /// Raised with the new effective value, only when SetPrecisionModeActive actually changes
        /// it.
        /// </summary>
        public static event System.Action<bool> PrecisionModeChanged;

        public static void Initialize()
        {
            // Apply configuration defaults
            SetPrecisionModeActive(ModConfig.Build.EnablePrecisionModeByDefault.Value);
            IsRoofModeActive = ModConfig.Build.EnableRoofModeByDefault.Value;
            GridCellSize = ModConfig.Build.DefaultGridSize.Value;
            // Any later change to the default grid size setting overwrites the current cell size,
            // including a size chosen with CycleGridSize.
            ModConfig.Build.DefaultGridSize.SettingChanged += OnDefaultGridSizeChanged;
        }

        public static void Cleanup()
        {
            ModConfig.Build.DefaultGridSize.SettingChanged -= OnDefaultGridSizeChanged;
        }

        public static void EndHammerSession()
        {
            // Unlike ExitPieceEdit, this drops EditedPiece without moving it back to its recorded
            // original transform.
            IsHammerSessionActive = false;
            IsBuildCameraActive = false;
            EditState = PlacementEditState.Normal;
            FrozenGhostPosition = Vector3.zero;
            FrozenGhostOriginalPosition = Vector3.zero;
            EditedPiece = null;
            EditedPiecePosition = Vector3.zero;
            EditedPieceOriginalPosition = Vector3.zero;
            EditedPieceOriginalRotation = Quaternion.identity;
        }

        public static void ResetBuildSettings()
        {
            // Precision mode, the hammer session flag and the edit state are left untouched; only
            // frames, latches, roof mode, grid settings and the multiplier return to defaults.
            ActiveRotationFrame = RotationFrame.World;
            ActiveTranslationFrame = TranslationFrame.Local;
            ResetLatches();
            IsRoofModeActive = ModConfig.Build.EnableRoofModeByDefault.Value;
            IsGridSnapActive = false;
            IsGridOverlayVisible = false;
            ActiveGridFrame = GridFrame.World;
            ActiveGridSurface = GridSurface.Terrain;
            LocalGridOrigin = Vector3.zero;
            LocalGridRotation = Quaternion.identity;
            GridCellSize = ModConfig.Build.DefaultGridSize.Value;
            StepMultiplier = 1.0f;
        }

        public static void SetHammerSessionActive(bool active) => IsHammerSessionActive = active;
        public static void SetTargetClassification(bool isTerrainOp, bool isCornerRoof)
        {
            IsTerrainOpTarget = isTerrainOp;
            IsCornerRoofTarget = isCornerRoof;
        }

        public static GameObject GetActiveTargetObject(Player player)
        {
            // An in-place edited piece takes precedence over the placement ghost. With neither an
            // edited piece nor a live player, this returns null.
            if (EditedPiece) return EditedPiece.gameObject;
            if (!player) return null;
            return player.m_placementGhost;
        }

        // ── Build Camera ──────────────────────────────────────────────────────

        public static void ToggleBuildCamera()
        {
            IsBuildCameraActive = !IsBuildCameraActive;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Build Camera toggled: {IsBuildCameraActive}");
        }

        public static void ExitBuildCamera() => IsBuildCameraActive = false;

        // ── Ghost Positional Freeze ───────────────────────────────────────────

        public static void EnterGhostFreeze(Vector3 worldPosition, Vector3 originalPosition)
        {
            // The original position is kept so that ResetFrozenGhostPosition can return to it. The
            // working position starts at worldPosition, which may differ from the original.
            FrozenGhostOriginalPosition = originalPosition;
            FrozenGhostPosition = worldPosition;
            EditState = PlacementEditState.GhostFrozen;
        }

        public static void TranslateFrozenGhost(Vector3 delta) => FrozenGhostPosition += delta;

        public static void ResetFrozenGhostPosition() => FrozenGhostPosition = FrozenGhostOriginalPosition;

        public static bool ExitGhostFreeze()
        {
            // Returns false without changing anything when the ghost is not frozen, so callers can
            // tell whether a freeze actually ended. The stored positions are not cleared.
            if (EditState != PlacementEditState.GhostFrozen) return false;
            EditState = PlacementEditState.Normal;
            return true;
        }

        // ── In-Place Piece Edit ──────────────────────────────────────────────

        public static void EnterPieceEdit(Piece piece)
        {
            // The piece must be non-null because its transform is read immediately. The original
            // position and rotation are recorded for restoring on cancel. EditedPiecePosition is
            // the working copy that TranslateEditedPiece moves.
            EditedPiece = piece;
            EditedPieceOriginalPosition = piece.transform.position;
            EditedPiecePosition = EditedPieceOriginalPosition;
            EditedPieceOriginalRotation = piece.transform.rotation;
            EditState = PlacementEditState.InPlaceEdit;
        }

        public static void TranslateEditedPiece(Vector3 delta) => EditedPiecePosition += delta;

        public static void ResetEditedPiecePosition() => EditedPiecePosition = EditedPieceOriginalPosition;

        public static void ExitPieceEdit(bool placedSuccessfully)
        {
            if (EditedPiece)
            {
                // On a failed or cancelled placement, the piece's transform is put back to the
                // values recorded by EnterPieceEdit; on success it stays where it was placed.
                if (!placedSuccessfully)
                {
                    EditedPiece.transform.position = EditedPieceOriginalPosition;
                    EditedPiece.transform.rotation = EditedPieceOriginalRotation;
                }
                EditedPiece = null;
            }
            // Cleared even when no piece was held. The recorded original position and rotation are
            // left as they were.
            EditedPiecePosition = Vector3.zero;
            EditState = PlacementEditState.Normal;
        }

        // ── Toggles & Frame/Step Preferences ────────────────────────────────

        public static void TogglePrecisionMode()
        {
            SetPrecisionModeActive(!IsPrecisionModeActive);
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Precision Mode toggled: {IsPrecisionModeActive}");
            HudMessageUtils.ShowTopLeft(IsPrecisionModeActive ? "Precision Mode: ON" : "Precision Mode: OFF");
        }

        public static void ShiftStepPreset(int offset)
        {
            int minPreset = 0;
            int maxPreset = 4;
            // Treats the presets as the integers 0 to 4, five values in all.
            int presetCount = (maxPreset - minPreset) + 1;
            
            int current = (int)ActiveStepPreset;
            // Wraps around in both directions. Shifting 0 by -1 gives (0 - 1 + 5) % 5 = 4, and
            // shifting 4 by +1 gives (4 + 1 + 5) % 5 = 0.
            int shifted = minPreset + (current - minPreset + offset + presetCount) % presetCount;

            ActiveStepPreset = (StepPreset)shifted;

            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Step Preset shifted to: {ActiveStepPreset}");
        }

        public static void DoubleStepMultiplier()
        {
            // Doubling is capped at 8, so repeated presses go 1, 2, 4, 8, 8.
            StepMultiplier = Mathf.Min(StepMultiplier * 2.0f, 8.0f);
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Step multiplier scaled: {StepMultiplier}x");
            HudMessageUtils.ShowTopLeft($"Step Scale: {StepMultiplier:0.###}x");
        }

        public static void HalveStepMultiplier()
        {
            // Halving is floored at 0.125, so repeated presses go 1, 0.5, 0.25, 0.125, 0.125.
            StepMultiplier = Mathf.Max(StepMultiplier * 0.5f, 0.125f);
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Step multiplier scaled: {StepMultiplier}x");
            HudMessageUtils.ShowTopLeft($"Step Scale: {StepMultiplier:0.###}x");
        }

        public static void ResetStepMultiplier()
        {
            StepMultiplier = 1.0f;
            Plugin.LogDebug($"[BuildStateManager] Step multiplier reset to 1x.");
            HudMessageUtils.ShowTopLeft("Step Scale: 1x");
        }

        public static float GetActiveRotationStep()
        {
            // Any preset other than the four named ones uses the Standard rotation step.
            float baseStep = ActiveStepPreset switch
            {
                StepPreset.UltraFine => ModConfig.Build.RotationStepUltraFine.Value,
                StepPreset.ExtraFine => ModConfig.Build.RotationStepExtraFine.Value,
                StepPreset.Fine => ModConfig.Build.RotationStepFine.Value,
                StepPreset.Coarse => ModConfig.Build.RotationStepCoarse.Value,
                _ => ModConfig.Build.RotationStepStandard.Value
            };
            // The scaled step goes through MathUtils.SnapScalar with SavedRotationStep and is then
            // raised to at least SavedRotationStep, so the result is never below that unit, even
            // if the snap yields zero.
            return Mathf.Max(MathUtils.SnapScalar(baseStep * StepMultiplier, MathUtils.SavedRotationStep), MathUtils.SavedRotationStep);
        }

        public static float GetActiveTranslationStep()
        {
            // Any preset other than the four named ones uses the Standard translation step.
            float baseStep = ActiveStepPreset switch
            {
                StepPreset.UltraFine => ModConfig.Build.TranslationStepUltraFine.Value,
                StepPreset.ExtraFine => ModConfig.Build.TranslationStepExtraFine.Value,
                StepPreset.Fine => ModConfig.Build.TranslationStepFine.Value,
                StepPreset.Coarse => ModConfig.Build.TranslationStepCoarse.Value,
                _ => ModConfig.Build.TranslationStepStandard.Value
            };
            // Unlike rotation, translation is neither snapped nor floored. A base of 0.1 with
            // multiplier 0.25 gives 0.025.
            return baseStep * StepMultiplier;
        }

        // ── Dedicated Axis Cyclers & Selectors ───────────────────────────────

        public static void ToggleAxis(RotationAxis axis)
        {
            // Selecting the already active axis falls back to Yaw, and toggling Yaw leaves Yaw
            // active.
            ActiveAxis = (ActiveAxis == axis) ? RotationAxis.Yaw : axis;
        }

        public static void SelectYawAxis()
        {
            ActiveAxis = RotationAxis.Yaw;
            Plugin.LogDebug($"[BuildStateManager] Selected axis: Yaw.");
        }

        public static void TogglePitchAxis()
        {
            ToggleAxis(RotationAxis.Pitch);
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] ActiveAxis toggled to {ActiveAxis}.");
        }

        public static void ToggleRollAxis()
        {
            ToggleAxis(RotationAxis.Roll);
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] ActiveAxis toggled to {ActiveAxis}.");
        }

        public static void CycleAxis()
        {
            // Cycles Yaw to Pitch to Roll and back to Yaw.
            ActiveAxis = ActiveAxis switch
            {
                RotationAxis.Yaw => RotationAxis.Pitch,
                RotationAxis.Pitch => RotationAxis.Roll,
                _ => RotationAxis.Yaw
            };
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] ActiveAxis cycled to {ActiveAxis}.");
        }

        public static void ResetLatches()
        {
            // Also called by ResetBuildSettings, so a settings reset returns the axis to Yaw and
            // the preset to Fine.
            ActiveAxis = RotationAxis.Yaw;
            ActiveStepPreset = StepPreset.Fine;
        }

        public static void ToggleRoofMode()
        {
            IsRoofModeActive = !IsRoofModeActive;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Roof Mode toggled: {IsRoofModeActive}");
            HudMessageUtils.ShowTopLeft(IsRoofModeActive ? "Roof Mode: ON" : "Roof Mode: OFF");
        }

        public static void CycleRotationFrame()
        {
            // Flips between World and Local; there are only these two states.
            ActiveRotationFrame = ActiveRotationFrame == RotationFrame.World ? RotationFrame.Local : RotationFrame.World;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Rotation Frame cycled to: {ActiveRotationFrame}");
            HudMessageUtils.ShowTopLeft($"Rotation Frame: {ActiveRotationFrame}");
        }

        public static void CycleTranslationFrame()
        {
            ActiveTranslationFrame = ActiveTranslationFrame == TranslationFrame.Local ? TranslationFrame.World : TranslationFrame.Local;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Translation Frame cycled to: {ActiveTranslationFrame}");
            HudMessageUtils.ShowTopLeft($"Nudge Frame: {ActiveTranslationFrame}");
        }

        public static void ToggleGridSnap()
        {
            IsGridSnapActive = !IsGridSnapActive;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Grid Snap toggled: {IsGridSnapActive}");
            HudMessageUtils.ShowTopLeft(IsGridSnapActive ? "Grid Snap: ON" : "Grid Snap: OFF");
        }

        public static void ToggleGridOverlayVisibility()
        {
            IsGridOverlayVisible = !IsGridOverlayVisible;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Grid Overlay toggled: {IsGridOverlayVisible}");
            HudMessageUtils.ShowTopLeft(IsGridOverlayVisible ? "Grid Overlay: ON" : "Grid Overlay: OFF");
        }

        // ── Local Grid Lifecycle ──────────────────────────────────────────────

        public static void ClearLocalGrid()
        {
            ActiveGridFrame = GridFrame.World;
            LocalGridOrigin = Vector3.zero;
            LocalGridRotation = Quaternion.identity;
            Plugin.LogDebug("[BuildStateManager] Local Grid cleared; reverted to World Grid.");
            HudMessageUtils.ShowTopLeft($"Grid Frame: World");
        }

        public static void AnchorLocalGrid(Vector3 origin, float yawDegrees, string pieceDisplayName, string prefabName)
        {
            LocalGridOrigin = origin;
            // Only the yaw is kept, so the local grid stays level whatever the tilt of the anchor
            // piece.
            LocalGridRotation = Quaternion.Euler(0f, yawDegrees, 0f);
            ActiveGridFrame = GridFrame.Local;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Local Grid anchored to '{prefabName}' at origin={LocalGridOrigin}, yaw={yawDegrees:F1}.");
            HudMessageUtils.ShowTopLeft($"Local Grid anchored to {pieceDisplayName}");
        }

        // ── Grid Size & Surface Type ─────────────────────────────────────────

        public static void ToggleGridSurface()
        {
            ActiveGridSurface = ActiveGridSurface == GridSurface.Terrain ? GridSurface.Flat : GridSurface.Terrain;
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Grid Surface toggled to: {ActiveGridSurface}");
            HudMessageUtils.ShowTopLeft($"Grid Surface: {ActiveGridSurface}");
        }

        public static void CycleGridSize()
        {
            // The thresholds also catch sizes that are not in the cycle. At or below 0.5 gives 1,
            // up to 1 gives 2, up to 2 gives 4, and anything larger gives 0.5. For example, a
            // configured 1.5 goes to 4, then to 0.5.
            GridCellSize = GridCellSize switch
            {
                <= 0.5f => 1.0f,
                <= 1.0f => 2.0f,
                <= 2.0f => 4.0f,
                _ => 0.5f
            };
            if (ModConfig.IsDebugLogging) Plugin.LogDebug($"[BuildStateManager] Grid Size cycled to: {GridCellSize}m");
            HudMessageUtils.ShowTopLeft($"Grid Size: {GridCellSize:F1}m");
        }

        private static void OnDefaultGridSizeChanged(object sender, System.EventArgs eventArgs)
        {
            // Runs on every change of the setting, replacing whatever cell size is currently
            // active.
            GridCellSize = ModConfig.Build.DefaultGridSize.Value;
        }

        public static void SetPrecisionModeActive(bool active)
        {
            // With the EnablePrecision master switch off, the result is always false whatever was
            // requested. An unchanged value returns early without raising the event.
            bool effective = active && ModConfig.General.EnablePrecision.Value;
            if (IsPrecisionModeActive == effective) return;
            IsPrecisionModeActive = effective;
            PrecisionModeChanged?.Invoke(effective);
        }
    }
}
