/*
 * Lets the player copy a placed piece they are aiming at, its rotation, or both, into the current
 * build selection and placement ghost, and posts a HUD message for each outcome. Each public
 * sampler first finds a target through TryGetAimedTarget, which takes the aimed piece without a
 * build reach limit. Piece sampling also requires that the piece exists in the equipped tool's
 * build pieces. CopyPiece changes the selection and refreshes the build menu. CopyRotation aligns
 * through PieceRotationEngine, then writes the vanilla rotation index and the ghost rotation.
 * ResolveNativeCopy decides, from BuildStateManager and the config, whether the game's own sample
 * action runs, is replaced, or is suppressed.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Sampling
{
    /// <summary>
    /// Copies an aimed-at placed piece and/or its rotation into the active build tool and placement ghost.
    /// </summary>
    public static class PieceEyedropper
    {
        /// <summary>
        /// True only when precision mode is on, no in-place edit is running, and the copy mode
        /// setting is not DisableCustom.
        /// </summary>
        public static bool IsCustomSamplingAvailable() =>
            BuildStateManager.IsPrecisionModeActive
            && BuildStateManager.EditState != PlacementEditState.InPlaceEdit
            && ModConfig.Build.PrecisionCopyBehavior.Value != PrecisionCopyMode.DisableCustom;

        /// <summary>
        /// Decides whether the vanilla sample action may run. Returns <c>true</c>
        /// when vanilla behavior should proceed; <c>false</c> when it should be suppressed.
        /// OverrideNative replaces it with sampling both piece and rotation; DisableNative
        /// suppresses it.
        /// </summary>
        public static bool ResolveNativeCopy(Player player)
        {
            if (!ModConfig.General.EnableMod.Value) return true;
            // This is checked before the precision check, so an in-place edit blocks vanilla
            // sampling even when precision mode is off.
            if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit) return false;
            if (!BuildStateManager.IsPrecisionModeActive) return true;

            switch (ModConfig.Build.PrecisionCopyBehavior.Value)
            {
                case PrecisionCopyMode.OverrideNative:
                    SampleTargetPieceAndRotation(player);
                    return false;
                case PrecisionCopyMode.DisableNative:
                    return false;
                // Any copy mode other than the two above lets vanilla sampling run.
                default:
                    return true;
            }
        }

        public static void SampleTargetPiece(Player player)
        {
            if (!TryGetSelectableTarget(player, out var target)) return;
            CopyPiece(player, target);
            HudMessageUtils.ShowTopLeft($"Sampled: {PieceUtils.GetDisplayName(target)}");
        }

        public static void SampleTargetRotation(Player player)
        {
            if (!TryGetAimedTarget(player, out var target)) return;
            // A ghost is required here because CopyRotation writes its transform directly.
            if (!player.m_placementGhost)
            {
                Plugin.LogDebug("[PieceEyedropper] Rotation copy rejected: no active placement ghost.");
                HudMessageUtils.ShowTopLeft("Select a build piece first to copy rotation onto.");
                return;
            }
            CopyRotation(player, target);
            string eulerReadout = MathUtils.FormatEulerPlain(target.transform.rotation.eulerAngles);
            HudMessageUtils.ShowTopLeft($"Copied rotation {eulerReadout} from {PieceUtils.GetDisplayName(target)}");
        }

        public static void SampleTargetPieceAndRotation(Player player)
        {
            // Uses the stricter selectable check, so the rotation is not copied either when the
            // piece is missing from the build menu.
            if (!TryGetSelectableTarget(player, out var target)) return;
            CopyPiece(player, target);
            CopyRotation(player, target);
            string eulerReadout = MathUtils.FormatEulerPlain(target.transform.rotation.eulerAngles);
            HudMessageUtils.ShowTopLeft($"Sampled: {PieceUtils.GetDisplayName(target)} {eulerReadout}");
        }

        private static bool TryGetAimedTarget(Player player, out Piece target)
        {
            target = BuildReachService.GetAimedPiece(player, enforceBuildReach: false);
            if (target) return true;
            Plugin.LogDebug("[PieceEyedropper] Sample rejected: no piece targeted in aim raycast.");
            HudMessageUtils.ShowTopLeft("Aim at a placed piece to sample.");
            return false;
        }

        private static bool TryGetSelectableTarget(Player player, out Piece target)
        {
            if (!TryGetAimedTarget(player, out target)) return false;
            // GetPieceIndex succeeds only when the target is found in the player's active build
            // pieces; the returned indices are discarded.
            if (player.m_buildPieces.GetPieceIndex(target, out _, out _)) return true;

            var name = PieceUtils.GetDisplayName(target);
            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEyedropper] Sample rejected: '{name}' not available in active build table.");
            }
            HudMessageUtils.ShowTopLeft($"'{name}' is not in the equipped tool's build menu.");
            return false;
        }

        private static void CopyPiece(Player player, Piece target)
        {
            player.SetSelectedPiece(target);
            // The menu is refreshed only when the HUD, its build UI and the piece selection panel
            // all exist or are visible; otherwise only the player's selection changes.
            if (Hud.instance && Hud.instance.m_buildUi && Hud.IsPieceSelectionVisible())
            {
                Hud.instance.m_buildUi.UpdatePieceSelection(target);
            }
            
            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEyedropper] Sampled piece {Utils.GetPrefabName(target.gameObject)} into active build tool.");
            }
        }

        private static void CopyRotation(Player player, Piece target)
        {
            PieceRotationEngine.MatchPieceRotation(target);
            var rotation = target.transform.rotation;

            // Sync vanilla rotation index with the copied yaw
            float step = Mathf.Max(1f, player.m_placeRotationDegrees);
            // The step is clamped to at least 1 degree and the count to at least 1, so the
            // division and modulo below never see zero. For example, a 22.5 step gives 16 steps.
            int totalSteps = Mathf.Max(1, Mathf.RoundToInt(360f / step));
            // The double modulo keeps the index in 0 to totalSteps-1. With a 22.5 step, yaw 337.5
            // gives 15, and yaw 359 rounds to 16, which wraps to 0.
            player.m_placeRotation = ((Mathf.RoundToInt(rotation.eulerAngles.y / step) % totalSteps) + totalSteps) % totalSteps;
            // The ghost takes the exact copied rotation, not the rotation implied by the snapped
            // index.
            player.m_placementGhost.transform.rotation = rotation;

            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEyedropper] Copied rotation from {Utils.GetPrefabName(target.gameObject)}: euler={rotation.eulerAngles}");
            }
        }
    }
}
