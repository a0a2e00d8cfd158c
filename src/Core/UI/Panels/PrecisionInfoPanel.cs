/*
 * Shows precision-mode state (step preset and sizes, rotation and translation frames, active axis,
 * roof mode) with a keymap row for each build action. The constructor registers keymap rows
 * through the Row helpers, which bind live delegates for key text, visibility, indicator and
 * label. Refresh runs only while precision mode is on and the player is in place mode. It builds a
 * snapshot of every state value shown, plus keybind and theme versions, and writes the step
 * summary row and refreshes the keymap rows only when that snapshot changes. Width is preseeded
 * from sample texts at construction, after keybind changes and after font-size changes.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.Input;
using QuaraVel.Core.State;
using System;
using UnityEngine;

namespace QuaraVel.Core.UI.Panels
{
    /// <summary>
    /// Keymap rows are built once; their delegates read BuildStateManager each time the rows
    /// refresh.
    /// </summary>
    public sealed class PrecisionInfoPanel : HudKeymapPanel
    {
        // Rotation rows hide while a terrain-op ghost is active; the roof-mode row
        // additionally requires a corner-roof target.
        private static readonly Func<bool> ShowsRotation = () => !BuildStateManager.IsTerrainOpGhostActive;
        private static readonly Func<bool> ShowsRoofMode = () =>
            !BuildStateManager.IsTerrainOpGhostActive && BuildStateManager.IsCornerRoofTarget;

        /// <summary>
        /// The only row written directly by this class; the keymap rows are updated through
        /// RefreshKeymapRows.
        /// </summary>
        private readonly HudLabelRow _stepSummaryRow;

        private PanelStateSnapshot _lastSnapshot;
        private bool _hasValidSnapshot;

        // Keybind version at which the width preseed last ran.
        private int _preseededKeybindVersion = -1;

        public PrecisionInfoPanel(Transform parentTransform)
            : base(parentTransform, "MBH_PrecisionInfoPanel", ModConfig.Hud.PrecisionPanelLayout)
        {
            // Pitch is used as the sample axis in several indicators and in the width preseed
            // label.
            Panel.SetFloatingHeader("Precision");

            _stepSummaryRow = Panel.AddRow("Step Size:", false);

            // The step preset row shows a pair of key bindings and five pips. Both indicator
            // delegates produce five pips, one from the live preset and one from the fixed Fine
            // preset.
            Row(PrecisionKeymapRow.StepPreset,
                () => HudKeybindFormatter.FormatPair(BuildActions.DecreaseStepPreset, BuildActions.IncreaseStepPreset),
                null,
                new HudIndicator(
                    () => FormatStepPips(BuildStateManager.ActiveStepPreset),
                    () => FormatStepPips(StepPreset.Fine)),
                null);
            // Key text is built by a delegate, so rebinding is reflected on the next row refresh.
            Row(PrecisionKeymapRow.AdjustStep, () => HudKeybindFormatter.FormatPair(BuildActions.HalveStepMultiplier, BuildActions.DoubleStepMultiplier));
            Row(PrecisionKeymapRow.ResetStep, BuildActions.ResetStepMultiplier);
            // The indicator picks the Local or World status text from the live rotation frame.
            Row(PrecisionKeymapRow.RotationFrame, BuildActions.CycleRotationFrame, ShowsRotation,
                HudIndicator.Choice(() => BuildStateManager.ActiveRotationFrame == RotationFrame.Local,
                    () => HudTheme.StatusRotationLocal, () => HudTheme.StatusRotationWorld));
            // Shown only for corner-roof targets outside terrain ops; the indicator is on or off
            // from roof mode.
            Row(PrecisionKeymapRow.RoofMode, BuildActions.ToggleRoofMode, ShowsRoofMode,
                HudIndicator.OnOff(() => BuildStateManager.IsRoofModeActive));
            // The indicator names the active axis, and Pitch is supplied as the fixed alternative.
            Row(PrecisionKeymapRow.Rotate, HudKeybindFormatter.FormatRotate, ShowsRotation,
                new HudIndicator(
                    () => FormatAxisName(BuildStateManager.ActiveAxis),
                    () => FormatAxisName(RotationAxis.Pitch)));
            // Each axis row highlights its symbol when its bit is set in ActiveAxis and shows a
            // hollow glyph otherwise.
            Row(PrecisionKeymapRow.YawAxis, BuildActions.SelectYawAxis, ShowsRotation, AxisIndicator(RotationAxis.Yaw, "◁▷"));
            Row(PrecisionKeymapRow.PitchAxis, BuildActions.SelectPitchAxis, ShowsRotation, AxisIndicator(RotationAxis.Pitch, "△▽"));
            Row(PrecisionKeymapRow.RollAxis, BuildActions.SelectRollAxis, ShowsRotation, AxisIndicator(RotationAxis.Roll, "○"));
            // The label follows the active axis, for example "Reset Yaw:".
            ActiveAxisRow(PrecisionKeymapRow.ResetAxis, BuildActions.ResetActiveAxis, "Reset");
            Row(PrecisionKeymapRow.ResetAllAxes, BuildActions.ResetAllAxes, ShowsRotation);
            Row(PrecisionKeymapRow.MirrorRotation, BuildActions.MirrorPieceRotation, ShowsRotation);
            ActiveAxisRow(PrecisionKeymapRow.FlipAxis, BuildActions.FlipActiveAxis, "Flip");
            // Translation frame rows have no visibility delegate, so they stay visible during
            // terrain ops.
            Row(PrecisionKeymapRow.NudgeFrame, BuildActions.CycleTranslationFrame, null,
                HudIndicator.Choice(() => BuildStateManager.ActiveTranslationFrame == TranslationFrame.World,
                    () => HudTheme.StatusNudgeWorld, () => HudTheme.StatusNudgeLocal));
            Row(PrecisionKeymapRow.Nudge, HudKeybindFormatter.FormatForwardNudge);
            // These extra nudge lines pass an empty label, so they show key text under the first
            // nudge row.
            Row(PrecisionKeymapRow.Nudge, HudKeybindFormatter.FormatSideNudge, null, null, string.Empty);
            Row(PrecisionKeymapRow.Nudge, HudKeybindFormatter.FormatVerticalNudge, null, null, string.Empty);
            Row(PrecisionKeymapRow.ResetNudge, BuildActions.ResetNudge);
            Row(PrecisionKeymapRow.ResetSettings, BuildActions.ResetBuildSettings);

            // Anchors and pivot are set to the bottom-right corner.
            Panel.SetAnchors(new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(1f, 0f));

            // Size the panel before its first refresh.
            PreseedConstantWidth();

            // Starts hidden until a Refresh passes both gates.
            Panel.SetActive(false);
        }

        public void Refresh(Player localPlayer)
        {
            // Hiding through the override also invalidates the snapshot.
            if (!ModConfig.Hud.PrecisionPanelLayout.Show.Value)
            {
                SetActive(false);
                return;
            }

            // Needs a non-null player, since InPlaceMode is called on it with no null check.
            if (!BuildStateManager.IsPrecisionModeActive || !localPlayer.InPlaceMode())
            {
                SetActive(false);
                return;
            }

            PlacementEditState editState = BuildStateManager.EditState;
            Panel.SetActive(true);

            int currentKeybindVersion = HudKeybindFormatter.KeybindVersion;
            // A keybind change can widen the key text, so the width is cleared and measured again
            // before the rows are drawn.
            if (_preseededKeybindVersion != currentKeybindVersion)
            {
                // Keybinds changed: reset and re-measure the constant width.
                Panel.ResetClampedWidth();
                PreseedConstantWidth();
            }

            // Captures every value the summary and keymap rows depend on, so an unchanged snapshot
            // means the text would be the same.
            var currentSnapshot = new PanelStateSnapshot(
                editState,
                BuildStateManager.IsTerrainOpGhostActive,
                BuildStateManager.IsCornerRoofTarget,
                BuildStateManager.IsRoofModeActive,
                BuildStateManager.ActiveStepPreset,
                BuildStateManager.GetActiveRotationStep(),
                BuildStateManager.GetActiveTranslationStep(),
                BuildStateManager.StepMultiplier,
                BuildStateManager.ActiveRotationFrame,
                BuildStateManager.ActiveAxis,
                BuildStateManager.ActiveTranslationFrame,
                currentKeybindVersion,
                HudTheme.ThemeVersion);

            // On a match, the summary, keymap rows and width are all left as they are.
            if (_hasValidSnapshot && currentSnapshot.Equals(_lastSnapshot)) return;
            _lastSnapshot = currentSnapshot;
            _hasValidSnapshot = true;

            // ---- Step Size summary row ------------------------------------------------
            // A multiplier other than 1 is shown as the Custom preset.
            bool isCustom = !Mathf.Approximately(currentSnapshot.StepMultiplier, 1f);
            // Example: rotation 22.5, translation 0.5 and multiplier 2 read "Custom", then
            // "22.5°", separator, "0.5m", separator, "2x". A multiplier of 1 adds nothing.
            string multiplierMarkup = isCustom
                ? $"{HudTheme.BrokenBarSeparator}{currentSnapshot.StepMultiplier:0.###}x" : string.Empty;
            // Terrain ops have no rotation, so only the translation step and multiplier are shown.
            string summaryMetric = currentSnapshot.IsTerrainOp
                ? $"{currentSnapshot.TranslationStep:0.###}m{multiplierMarkup}"
                : $"{currentSnapshot.RotationStep:0.#}°{HudTheme.BrokenBarSeparator}{currentSnapshot.TranslationStep:0.###}m{multiplierMarkup}";

            // With a multiplier of 1, the preset's enum name and color are used instead.
            string summaryPresetName = isCustom ? "Custom" : currentSnapshot.ActiveStepPreset.ToString();
            string summaryColorHex = isCustom
                ? HudTheme.StepCustomHex : HudTheme.GetStepColorHex(currentSnapshot.ActiveStepPreset);
            // The metric goes through HudTheme.Measure inside the secondary color, the same markup
            // the width preseed samples.
            _stepSummaryRow.SetValue(
                $"<color={summaryColorHex}><b>{summaryPresetName}</b></color> " +
                $"<color={HudTheme.SecondaryValueHex}>{HudTheme.Measure(summaryMetric)}</color>");

            // ---- Shared keymap rows ---------------------------------------------------
            RefreshKeymapRows();
            // Runs after the rows are updated, so the width reflects the new text.
            Panel.UpdateClampedWidth();
        }

        // ---- IActivatable -----------------------------------------------------

        public override void SetActive(bool active)
        {
            // Unlike the placement panel, hiding does not reset the clamped width here.
            if (!active)
            {
                _hasValidSnapshot = false;
            }

            base.SetActive(active);
        }

        // ---- Overrides --------------------------------------------------------

        protected override void OnFontSizeChanged()
        {
            // The snapshot is cleared so rows are rewritten, and widths are sampled again at the
            // new size.
            _hasValidSnapshot = false;

            // Font size changes alter the measured widths.
            PreseedConstantWidth();
        }

        // ---- Helpers ----------------------------------------------------------

        private static string FormatAxisSymbol(RotationAxis axis)
        {
            // Pitch and Roll get their own glyphs; every other value, Yaw included, falls back to
            // the horizontal arrows.
            string glyph = axis == RotationAxis.Pitch ? "▲▼" : axis == RotationAxis.Roll ? "◉" : "◀▶";
            return $"<color={HudTheme.GetAxisColorHex(axis)}><b>{glyph}</b></color>";
        }

        private static string FormatAxisName(RotationAxis axis)
        {
            // Example: Roll gives the colored "◉" followed by a bold "Roll".
            return $"{FormatAxisSymbol(axis)} <b>{axis}</b>";
        }

        private static HudIndicator AxisIndicator(RotationAxis axis, string inactiveGlyph)
        {
            // Uses a bit test, so an axis row is highlighted whenever ActiveAxis contains that
            // axis bit, even alongside other bits.
            return HudIndicator.Choice(
                () => (BuildStateManager.ActiveAxis & axis) != 0,
                () => FormatAxisSymbol(axis),
                () => inactiveGlyph);
        }

        private static string FormatStepPips(StepPreset activePreset)
        {
            string result = string.Empty;
            // Casts indices 0 to 4 to StepPreset, so the pips follow the enum's numeric order and
            // always number five.
            for (int index = 0; index <= 4; index++)
            {
                StepPreset pipPreset = (StepPreset)index;
                // Only the pip equal to the active preset is filled and colored; the rest are
                // hollow.
                result += pipPreset == activePreset
                    ? $"<color={HudTheme.GetStepColorHex(pipPreset)}><b>◈</b></color>"
                    : "◇";
            }

            return result;
        }

        /// <summary>
        /// Key text is looked up when the row refreshes, not when it is registered; getLabel allows
        /// a label computed at runtime.
        /// </summary>
        private void Row(PrecisionKeymapRow row, BuildAction action, Func<bool> isVisible = null, HudIndicator indicator = null, Func<string> getLabel = null)
        {
            AddKeymapRow(ModConfig.Hud.Get(row), () => HudKeybindFormatter.Format(action), null, isVisible, indicator, getLabel, null);
        }

        /// <summary>
        /// The label here is a fixed string; passing string.Empty is how the continuation nudge
        /// lines are made.
        /// </summary>
        private void Row(PrecisionKeymapRow row, Func<string> getKeyText, Func<bool> isVisible = null, HudIndicator indicator = null, string label = null)
        {
            AddKeymapRow(ModConfig.Hud.Get(row), getKeyText, null, isVisible, indicator, null, label);
        }

        private void ActiveAxisRow(PrecisionKeymapRow row, BuildAction action, string verb)
        {
            // The setting is captured once, so the visibility delegate can also check this row's
            // own ShowKeymap toggle each refresh.
            KeymapRowSetting setting = ModConfig.Hud.Get(row);
            Row(row,
                action,
                () => ShowsRotation() && setting.ShowKeymap.Value,
                new HudIndicator(
                    () => FormatAxisSymbol(BuildStateManager.ActiveAxis),
                    () => FormatAxisSymbol(RotationAxis.Pitch)),
                () => $"{verb} {BuildStateManager.ActiveAxis}:");
        }

        /// <summary>
        /// Records the widest label and summary texts this panel can show, then
        /// observes the keymap row widths, so the panel width stays stable.
        /// </summary>
        private void PreseedConstantWidth()
        {
            // Recorded first, so Refresh will not preseed again until the keybind version moves.
            _preseededKeybindVersion = HudKeybindFormatter.KeybindVersion;

            // The Pitch form of the active-axis labels is used as the label sample, with no value.
            Panel.ObserveSampleWidths("Reset Pitch:", string.Empty);
            // Widest summary value: the Custom preset with the longest step and multiplier tokens.
            string maximalSummaryMetric = $"5.6°{HudTheme.BrokenBarSeparator}0.125m{HudTheme.BrokenBarSeparator}0.125x";
            // The sample uses the same color and Measure markup as the live summary row, so its
            // width matches what Refresh renders.
            Panel.ObserveSampleWidths(_stepSummaryRow.Label.text,
                $"<color={HudTheme.StepCustomHex}><b>Custom</b></color> " +
                $"<color={HudTheme.SecondaryValueHex}>{HudTheme.Measure(maximalSummaryMetric)}</color>");

            // Keymap row widths are measured last, after the label and summary samples.
            ObserveKeymapRowWidths();
        }

        // ---- Change-Detection Snapshot ----------------------------------------

        private readonly struct PanelStateSnapshot : IEquatable<PanelStateSnapshot>
        {
            /// <summary>
            /// Enums and booleans are compared exactly; the three float steps use
            /// Mathf.Approximately.
            /// </summary>
            public readonly PlacementEditState EditState;
            public readonly bool IsTerrainOp;
            public readonly bool IsCornerRoof;
            public readonly bool IsRoofModeActive;
            public readonly StepPreset ActiveStepPreset;
            public readonly float RotationStep;
            public readonly float TranslationStep;
            public readonly float StepMultiplier;
            public readonly RotationFrame ActiveRotationFrame;
            public readonly RotationAxis ActiveAxis;
            public readonly TranslationFrame ActiveTranslationFrame;
            public readonly int KeybindVersion;
            public readonly int ThemeVersion;

            public PanelStateSnapshot(PlacementEditState editState, bool isTerrainOp, bool isCornerRoof,
                                      bool isRoofModeActive, StepPreset activeStepPreset, float rotationStep,
                                      float translationStep, float stepMultiplier, RotationFrame activeRotationFrame,
                                      RotationAxis activeAxis, TranslationFrame activeTranslationFrame,
                                      int keybindVersion, int themeVersion)
            {
                EditState = editState;
                IsTerrainOp = isTerrainOp;
                IsCornerRoof = isCornerRoof;
                IsRoofModeActive = isRoofModeActive;
                ActiveStepPreset = activeStepPreset;
                RotationStep = rotationStep;
                TranslationStep = translationStep;
                StepMultiplier = stepMultiplier;
                ActiveRotationFrame = activeRotationFrame;
                ActiveAxis = activeAxis;
                ActiveTranslationFrame = activeTranslationFrame;
                KeybindVersion = keybindVersion;
                ThemeVersion = themeVersion;
            }

            public bool Equals(PanelStateSnapshot other)
            {
                // Small float noise in the step values does not count as a change, while keybind
                // or theme version bumps always do.
                return EditState == other.EditState
                    && IsTerrainOp == other.IsTerrainOp
                    && IsCornerRoof == other.IsCornerRoof
                    && IsRoofModeActive == other.IsRoofModeActive
                    && ActiveStepPreset == other.ActiveStepPreset
                    && Mathf.Approximately(RotationStep, other.RotationStep)
                    && Mathf.Approximately(TranslationStep, other.TranslationStep)
                    && Mathf.Approximately(StepMultiplier, other.StepMultiplier)
                    && ActiveRotationFrame == other.ActiveRotationFrame
                    && ActiveAxis == other.ActiveAxis
                    && ActiveTranslationFrame == other.ActiveTranslationFrame
                    && KeybindVersion == other.KeybindVersion
                    && ThemeVersion == other.ThemeVersion;
            }
        }
    }
}
