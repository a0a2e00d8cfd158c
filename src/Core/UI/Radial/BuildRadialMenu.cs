/*
 * Builds the mod's build radial menu tree and opens it through the game's shared HUD radial.
 * Initialize must run once before Open. It creates a fixed root page holding a Precision toggle,
 * six group entries for the Rotation, Nudge, Step, Grid, Sample and Edit pages, and a Build Camera
 * toggle. Open prepares the game's radial, adds extra close triggers and sets IsOpen.
 * RefreshOpenState clears IsOpen once the game reports the radial gone. Status lambdas read
 * BuildStateManager, and the actions come from BuildActions.
 */
using System;
using QuaraVel.Core.Input;
using QuaraVel.Core.State;
using UnityEngine;
using Valheim.UI;

namespace QuaraVel.Core.UI.Radial
{
    public static class BuildRadialMenu
    {
        private static BuildRadialPage _rootPage;
        /// <summary>
        /// -1 means no frame has consumed the toggle key yet; frame counts start at 0, so the first
        /// frame is not blocked.
        /// </summary>
        private static int _toggleKeyFrame = -1;

        /// <summary>
        /// Set by Open and cleared only by RefreshOpenState, so it stays true until that method is
        /// polled.
        /// </summary>
        public static bool IsOpen { get; private set; }

        public static void Initialize()
        {
            // Pages and entries are created once here; their status lambdas run only when
            // CreateElement builds an element.
            var rotationPage = new BuildRadialPage("Rotation", new[]
            {
                BuildRadialEntry.Toggle("Rotation Frame", BuildActions.CycleRotationFrame,
                    () => BuildStateManager.ActiveRotationFrame.ToString()),
                BuildRadialEntry.Toggle("Roof Mode", BuildActions.ToggleRoofMode,
                    () => FormatOnOff(BuildStateManager.IsRoofModeActive)),
                BuildRadialEntry.OneShot("Reset Axis", BuildActions.ResetActiveAxis,
                    () => BuildStateManager.ActiveAxis.ToString()),
                BuildRadialEntry.OneShot("Reset All Axes", BuildActions.ResetAllAxes),
                BuildRadialEntry.OneShot("Mirror Rotation", BuildActions.MirrorPieceRotation),
                BuildRadialEntry.OneShot("Flip Axis", BuildActions.FlipActiveAxis,
                    () => BuildStateManager.ActiveAxis.ToString())
            });

            var nudgePage = new BuildRadialPage("Nudge", new[]
            {
                BuildRadialEntry.Toggle("Nudge Frame", BuildActions.CycleTranslationFrame,
                    () => BuildStateManager.ActiveTranslationFrame.ToString()),
                BuildRadialEntry.OneShot("Reset Nudge", BuildActions.ResetNudge)
            });

            // All step entries are Toggles, so the menu stays open after each step change.
            var stepPage = new BuildRadialPage("Step", new[]
            {
                BuildRadialEntry.Toggle("Larger Step", BuildActions.IncreaseStepPreset, FormatStepPreset),
                BuildRadialEntry.Toggle("Smaller Step", BuildActions.DecreaseStepPreset, FormatStepPreset),
                BuildRadialEntry.Toggle("Double Step", BuildActions.DoubleStepMultiplier, FormatStepMultiplier),
                BuildRadialEntry.Toggle("Halve Step", BuildActions.HalveStepMultiplier, FormatStepMultiplier),
                BuildRadialEntry.Toggle("Reset Step Scale", BuildActions.ResetStepMultiplier, FormatStepMultiplier)
            });

            // Grid Size status uses one decimal, so a cell size of 2 shows "2.0m".
            var gridPage = new BuildRadialPage("Grid", new[]
            {
                BuildRadialEntry.Toggle("Grid Snap", BuildActions.ToggleGridSnap,
                    () => FormatOnOff(BuildStateManager.IsGridSnapActive)),
                BuildRadialEntry.Toggle("Grid Overlay", BuildActions.ToggleGridOverlay,
                    () => FormatOnOff(BuildStateManager.IsGridOverlayVisible)),
                BuildRadialEntry.Toggle("Grid Frame", BuildActions.ToggleLocalGrid,
                    () => BuildStateManager.ActiveGridFrame.ToString()),
                BuildRadialEntry.Toggle("Grid Surface", BuildActions.ToggleGridSurface,
                    () => BuildStateManager.ActiveGridSurface.ToString()),
                BuildRadialEntry.Toggle("Grid Size", BuildActions.CycleGridSize,
                    () => string.Format("{0:F1}m", BuildStateManager.GridCellSize))
            });

            var samplePage = new BuildRadialPage("Sample", new[]
            {
                BuildRadialEntry.OneShot("Sample Piece", BuildActions.SamplePiece),
                BuildRadialEntry.OneShot("Sample Rotation", BuildActions.MatchPieceRotation),
                BuildRadialEntry.OneShot("Sample Both", BuildActions.SamplePieceAndRotation)
            });

            var editPage = new BuildRadialPage("Edit", new[]
            {
                BuildRadialEntry.Toggle("Freeze Ghost", BuildActions.ToggleGhostFreeze,
                    () => FormatOnOff(BuildStateManager.EditState == PlacementEditState.GhostFrozen)),
                BuildRadialEntry.OneShot("Edit Piece", BuildActions.TogglePieceEdit,
                    () => FormatOnOff(BuildStateManager.EditState == PlacementEditState.InPlaceEdit)),
                BuildRadialEntry.OneShot("Reset Settings", BuildActions.ResetBuildSettings)
            });

            // Precision and Build Camera sit at the top level as direct toggles beside the six
            // groups.
            _rootPage = new BuildRadialPage("Master Builder", new[]
            {
                BuildRadialEntry.Toggle("Precision", BuildActions.TogglePrecisionMode,
                    () => FormatOnOff(BuildStateManager.IsPrecisionModeActive)),
                BuildRadialEntry.Group(rotationPage),
                BuildRadialEntry.Group(nudgePage),
                BuildRadialEntry.Group(stepPage),
                BuildRadialEntry.Group(gridPage),
                BuildRadialEntry.Group(samplePage),
                BuildRadialEntry.Group(editPage),
                BuildRadialEntry.Toggle("Build Camera", BuildActions.ToggleBuildCamera,
                    () => FormatOnOff(BuildStateManager.IsBuildCameraActive))
            });
        }

        /// <summary>
        /// Requires Initialize to have set _rootPage.
        /// </summary>
        public static void Open(Player player)
        {
            // Nothing to show when no entry is available.
            if (!_rootPage.HasAvailableEntries)
            {
                return;
            }

            // Resets the game's shared radial before reusing it: ends running animations, reloads
            // its settings and clears its state, then sets the input delay and opening animation.
            RadialBase radialMenu = Hud.instance.m_radialMenu;
            radialMenu.Active = true;
            radialMenu.CanOpen = true;
            radialMenu.m_animationManager.EndAll();
            radialMenu.LoadSettings();
            radialMenu.ResetAllVariables();
            radialMenu.OnInteractionDelay = PlayerController.SetTakeInputDelay;
            radialMenu.ShouldAnimateIn = true;

            // The game's own close check is captured and chained. Because || short-circuits, the
            // chord-layer button is checked only when the game does not close the menu. The toggle
            // key is consumed only when neither of those closes it, so a close caused elsewhere
            // leaves the key press for other callers this frame.
            Func<bool> gameClose = radialMenu.GetClose;
            radialMenu.GetClose = () => gameClose() || GamepadChordLayer.IsLayerButtonPressed() || TryConsumeToggleKey();
            radialMenu.Active = true;
            // Dying closes the menu at once. Removed first, so opening again adds it only once.
            player.m_onDeath -= radialMenu.InstantClose;
            player.m_onDeath += radialMenu.InstantClose;
            // Opens at the root page with no parent page.
            radialMenu.Open(_rootPage, null);
            IsOpen = true;
        }

        // Clears the flag once the game's radial is no longer shown.
        public static void RefreshOpenState()
        {
            // Hud.InRadial is polled here, so a close by any route, death included, is only
            // noticed when this runs.
            if (IsOpen && !Hud.InRadial())
                IsOpen = false;
        }

        /// <summary>
        /// Example: the key goes down at frame 500. The first call stores 500 and returns true, a
        /// second call in frame 500 returns false, and a call in frame 501 needs a new key-down.
        /// </summary>
        public static bool TryConsumeToggleKey()
        {
            // The toggle key is consumed at most once per frame, so every
            // caller in the same frame agrees.
            if (Time.frameCount == _toggleKeyFrame || !ZInput.GetButtonDown(BuildActions.OpenBuildRadial.Button.Name))
                return false;
            _toggleKeyFrame = Time.frameCount;
            return true;
        }

        private static string FormatOnOff(bool isOn) => isOn ? "On" : "Off";

        private static string FormatStepPreset() => BuildStateManager.ActiveStepPreset.ToString();

        /// <summary>
        /// Prints up to three decimals without trailing zeros: 2 gives "2x", 0.5 gives "0.5x" and
        /// 0.3333 gives "0.333x".
        /// </summary>
        private static string FormatStepMultiplier() => string.Format("{0:0.###}x", BuildStateManager.StepMultiplier);
    }
}
