/*
 * Shows the keybinds and on/off readouts for precision mode, the build camera, ghost freeze, piece
 * sampling, piece editing and the grid. Each row is tied to one of three feature toggles, and may
 * also have its own visibility probe and state indicator. The constructor registers the rows,
 * measures their constant widths, subscribes to the three toggles and starts hidden. Each Refresh
 * decides whether the panel is shown at all. It then redraws the rows only when a snapshot of the
 * state they read differs from the previous one. Hiding, font changes and toggle changes clear
 * that snapshot, so the next shown Refresh always redraws.
 */
using System;
using UnityEngine;
using QuaraVel.Configuration;
using QuaraVel.Core.Input;
using QuaraVel.Core.Sampling;
using QuaraVel.Core.State;

namespace QuaraVel.Core.UI.Panels;

/// <summary>
/// Everything the <b>Global</b> keymap section exposes, plus the build-state readouts that fit with it.
///
/// Each keybind row's text comes from <see cref="HudKeybindFormatter"/> while its visibility follows the
/// <b>enable</b> toggle for its feature and, where given, a state probe. "On/Off" readouts are driven by
/// the corresponding runtime state.
/// </summary>
public sealed class GlobalInfoPanel : HudKeymapPanel
{
    /// <summary>
    /// The state the rows were last drawn from. It is only compared while _hasValidSnapshot is
    /// true, because before the first draw it holds default values.
    /// </summary>
    private PanelStateSnapshot _lastSnapshot;
    private bool _hasValidSnapshot;
    /// <summary>
    /// Set by PreseedConstantWidth, which the constructor already calls, so the -1 is replaced
    /// before the first Refresh. Refresh compares it with the current keybind version to detect
    /// rebinding.
    /// </summary>
    private int _preseededKeybindVersion = -1;

    public GlobalInfoPanel(Transform parentTransform)
        : base(parentTransform, "MBH_GlobalInfoPanel", ModConfig.Hud.GlobalPanelLayout)
    {
        Panel.SetFloatingHeader("Global");

        // -- Precision mode. ----------------------------------------------------------------
        Row(GlobalKeymapRow.Precision, BuildActions.TogglePrecisionMode,
            enabled: PrecisionEnabled, indicator: HudIndicator.OnOff(PrecisionOn));

        // -- Build camera. ------------------------------------------------------------------
        Row(GlobalKeymapRow.BuildCamera, BuildActions.ToggleBuildCamera,
            enabled: CameraEnabled,
            indicator: HudIndicator.Choice(CameraOn,
                () => HudTheme.StatusBuildCameraOn, () => HudTheme.StatusOff));

        // -- Ghost freeze and the edit grammar owned by Precision mode. ----------------------
        Row(GlobalKeymapRow.FreezeGhost, BuildActions.ToggleGhostFreeze,
            enabled: PrecisionEnabled, visible: PrecisionOn,
            indicator: HudIndicator.Choice(GhostFrozen,
                () => HudTheme.StatusGhostFreezeOn, () => HudTheme.StatusOff));
        // The three sampling rows show only while custom sampling is available. Unlike the freeze
        // and edit rows, they do not also require precision mode to be on.
        Row(GlobalKeymapRow.SamplePiece, BuildActions.SamplePiece,
            enabled: PrecisionEnabled, visible: SamplingAvailable);
        Row(GlobalKeymapRow.SampleRotation, BuildActions.MatchPieceRotation,
            enabled: PrecisionEnabled, visible: SamplingAvailable);
        Row(GlobalKeymapRow.SampleBoth, BuildActions.SamplePieceAndRotation,
            enabled: PrecisionEnabled, visible: SamplingAvailable);
        Row(GlobalKeymapRow.EditPiece, BuildActions.TogglePieceEdit,
            enabled: PrecisionEnabled, visible: PrecisionOn,
            indicator: HudIndicator.OnOff(InEdit));
        // The pair overload formats both the commit and the toggle-edit bindings into one key
        // text, and it takes no indicator. Commit and cancel show only while EditState is
        // InPlaceEdit.
        Row(GlobalKeymapRow.CommitEdit, BuildActions.CommitPieceEdit, BuildActions.TogglePieceEdit,
            enabled: PrecisionEnabled, visible: InEdit);
        Row(GlobalKeymapRow.CancelEdit, BuildActions.CancelPieceEdit,
            enabled: PrecisionEnabled, visible: InEdit);

        // -- Grid. --------------------------------------------------------------------------
        Row(GlobalKeymapRow.GridSnap, BuildActions.ToggleGridSnap,
            enabled: GridEnabled, indicator: HudIndicator.OnOff(GridSnapOn));
        Row(GlobalKeymapRow.GridOverlay, BuildActions.ToggleGridOverlay,
            enabled: GridEnabled, indicator: HudIndicator.OnOff(OverlayOn));
        // Frame, surface and size rows show only while the grid overlay is visible. This indicator
        // picks the Local label when ActiveGridFrame is Local and the World label otherwise.
        Row(GlobalKeymapRow.GridFrame, BuildActions.ToggleLocalGrid,
            enabled: GridEnabled, visible: OverlayOn,
            indicator: HudIndicator.Choice(
                static () => BuildStateManager.ActiveGridFrame == GridFrame.Local,
                () => HudTheme.StatusGridLocal, () => HudTheme.StatusGridWorld));
        Row(GlobalKeymapRow.GridSurface, BuildActions.ToggleGridSurface,
            enabled: GridEnabled, visible: OverlayOn,
            indicator: HudIndicator.Choice(
                static () => BuildStateManager.ActiveGridSurface == GridSurface.Flat,
                () => HudTheme.StatusGridFlat, () => HudTheme.StatusGridTerrain));
        // The indicator's live text follows GridCellSize. The array adds one more text built from
        // a fixed 4f cell size, which formats as "4.0m" before measuring and color.
        Row(GlobalKeymapRow.GridSize, BuildActions.CycleGridSize,
            enabled: GridEnabled, visible: OverlayOn,
            indicator: new HudIndicator(
                () => FormatGridSize(BuildStateManager.GridCellSize),
                new Func<string>[] { () => FormatGridSize(4f) }));

        // Anchor min, anchor max and pivot are all (1, 0): the bottom-right corner of the parent.
        Panel.SetAnchors(
            new Vector2(1f, 0f),
            new Vector2(1f, 0f),
            new Vector2(1f, 0f));
        // Runs after every row is added, so ObserveKeymapRowWidths sees the full set. It also
        // records the current keybind version.
        PreseedConstantWidth();

        // Destroy removes exactly these three handlers, so a toggle added here needs a matching
        // removal there.
        ModConfig.General.EnablePrecision.SettingChanged += OnFeatureSettingChanged;
        ModConfig.General.EnableBuildCamera.SettingChanged += OnFeatureSettingChanged;
        ModConfig.General.EnableGrid.SettingChanged += OnFeatureSettingChanged;

        // Starts hidden; the first Refresh that passes its checks shows it.
        Panel.SetActive(false);
    }

    public void Refresh(Player localPlayer)
    {
        // Every row's enabled probe reads one of these three settings, so with all three off no
        // row could appear.
        bool anyContent = ModConfig.General.EnablePrecision.Value
            || ModConfig.General.EnableBuildCamera.Value
            || ModConfig.General.EnableGrid.Value;

        // Goes through the SetActive override, so hiding also clears the snapshot.
        if (!ModConfig.Hud.GlobalPanelLayout.Show.Value || !anyContent)
        {
            SetActive(false);
            return;
        }

        // Shown only while the player is in place mode or holds an active special mode.
        bool inSpecialMode = BuildStateManager.HasActiveSpecialMode;
        // localPlayer is dereferenced here whenever no special mode is active, so a null player
        // would throw.
        bool inPlaceMode = localPlayer.InPlaceMode();
        if (!inSpecialMode && !inPlaceMode)
        {
            SetActive(false);
            return;
        }

        Panel.SetActive(true);

        // Keybinds changed since the last preseed: re-measure the constant widths.
        int version = HudKeybindFormatter.KeybindVersion;
        // Example: a rebind moves KeybindVersion from 7 to 8. The clamped width is reset and
        // re-measured, and the stored version becomes 8, so later frames skip this branch.
        if (_preseededKeybindVersion != version)
        {
            Panel.ResetClampedWidth();
            PreseedConstantWidth();
        }

        // Captures every build-state value that a probe or indicator reads, plus the keybind and
        // theme versions. The feature toggles are absent because their change events clear the
        // snapshot instead.
        PanelStateSnapshot snapshot = new(
            BuildStateManager.IsBuildCameraActive,
            BuildStateManager.EditState,
            BuildStateManager.IsPrecisionModeActive,
            BuildStateManager.IsGridSnapActive,
            BuildStateManager.IsGridOverlayVisible,
            BuildStateManager.ActiveGridFrame,
            BuildStateManager.ActiveGridSurface,
            BuildStateManager.GridCellSize,
            PieceEyedropper.IsCustomSamplingAvailable(),
            version,
            HudTheme.ThemeVersion);

        // Nothing the rows read has changed, so both the row rebuild and the width update are
        // skipped.
        if (_hasValidSnapshot && snapshot.Equals(_lastSnapshot))
        {
            return;
        }

        _lastSnapshot = snapshot;
        _hasValidSnapshot = true;

        // Rows are rebuilt before the width update, so the width reflects this frame's text.
        RefreshKeymapRows();
        Panel.UpdateClampedWidth();
    }

    public override void SetActive(bool active)
    {
        // Clearing the snapshot on hide makes the next shown frame redraw, even when the state
        // equals the one last drawn.
        if (!active) _hasValidSnapshot = false;
        base.SetActive(active);
    }

    public override void Destroy()
    {
        // Removes the three handlers the constructor added, before the base teardown.
        ModConfig.General.EnablePrecision.SettingChanged -= OnFeatureSettingChanged;
        ModConfig.General.EnableBuildCamera.SettingChanged -= OnFeatureSettingChanged;
        ModConfig.General.EnableGrid.SettingChanged -= OnFeatureSettingChanged;
        base.Destroy();
    }

    /// <summary>
    /// Re-measures the constant widths at the new font size and forces a redraw. Unlike
    /// OnFeatureSettingChanged, it does not reset the clamped width first.
    /// </summary>
    protected override void OnFontSizeChanged()
    {
        _hasValidSnapshot = false;
        PreseedConstantWidth();
    }

    /// <summary>
    /// One decimal place with an "m" suffix, for example 2.5 gives "2.5m". It uses the current
    /// culture, so the decimal separator can differ.
    /// </summary>
    private static string FormatGridSize(float cellSize)
        => "<color=" + HudTheme.SecondaryValueHex + ">"
           + HudTheme.Measure(string.Format("{0:F1}m", cellSize)) + "</color>";

    /// <summary>
    /// The key text is a lambda, so each evaluation reformats the action's current binding. The
    /// visible and indicator arguments may be left null.
    /// </summary>
    private void Row(GlobalKeymapRow row, BuildAction action, Func<bool> enabled,
        Func<bool> visible = null, HudIndicator indicator = null)
    {
        AddKeymapRow(
            ModConfig.Hud.Get(row),
            () => HudKeybindFormatter.Format(action),
            enabled, visible, indicator);
    }

    /// <summary>
    /// The two-action form always needs a visible probe and never carries an indicator.
    /// </summary>
    private void Row(GlobalKeymapRow row, BuildAction firstAction, BuildAction secondAction,
        Func<bool> enabled, Func<bool> visible)
    {
        AddKeymapRow(
            ModConfig.Hud.Get(row),
            () => HudKeybindFormatter.FormatPair(firstAction, secondAction),
            enabled, visible, null);
    }

    private void OnFeatureSettingChanged(object sender, EventArgs eventArgs)
    {
        // A newly enabled feature should expose its constant values on its first visible frame.
        Panel.ResetClampedWidth();
        // Runs after the width reset, so measuring starts from the newly enabled row set. Clearing
        // the snapshot then forces a redraw, because the toggles are not part of it.
        PreseedConstantWidth();
        _hasValidSnapshot = false;
    }

    private void PreseedConstantWidth()
    {
        // The version is stored before measuring, so Refresh treats the widths as current for this
        // version.
        _preseededKeybindVersion = HudKeybindFormatter.KeybindVersion;
        ObserveKeymapRowWidths();
    }

    // -- Visibility probes, one per feature gate and one per state readout.
    private static readonly Func<bool> PrecisionEnabled = static () => ModConfig.General.EnablePrecision.Value;
    private static readonly Func<bool> CameraEnabled = static () => ModConfig.General.EnableBuildCamera.Value;
    private static readonly Func<bool> GridEnabled = static () => ModConfig.General.EnableGrid.Value;
    private static readonly Func<bool> PrecisionOn = static () => BuildStateManager.IsPrecisionModeActive;
    private static readonly Func<bool> CameraOn = static () => BuildStateManager.IsBuildCameraActive;
    /// <summary>
    /// GhostFrozen and InEdit compare the same EditState against different values, so at most one
    /// of them is true at a time.
    /// </summary>
    private static readonly Func<bool> GhostFrozen = static () => BuildStateManager.EditState == PlacementEditState.GhostFrozen;
    private static readonly Func<bool> InEdit = static () => BuildStateManager.EditState == PlacementEditState.InPlaceEdit;
    private static readonly Func<bool> SamplingAvailable = static () => PieceEyedropper.IsCustomSamplingAvailable();
    private static readonly Func<bool> GridSnapOn = static () => BuildStateManager.IsGridSnapActive;
    private static readonly Func<bool> OverlayOn = static () => BuildStateManager.IsGridOverlayVisible;

    /// <summary>
    /// Immutable value snapshot of everything Refresh draws from, compared field by field.
    /// </summary>
    private readonly struct PanelStateSnapshot : IEquatable<PanelStateSnapshot>
    {
        public PanelStateSnapshot(
            bool isBuildCameraActive,
            PlacementEditState editState,
            bool precisionOn,
            bool gridSnapOn,
            bool gridOverlayOn,
            GridFrame activeGridFrame,
            GridSurface activeGridSurface,
            float gridCellSize,
            bool customSamplingAvailable,
            int keybindVersion,
            int themeVersion)
        {
            IsBuildCameraActive = isBuildCameraActive;
            EditState = editState;
            PrecisionOn = precisionOn;
            GridSnapOn = gridSnapOn;
            GridOverlayOn = gridOverlayOn;
            ActiveGridFrame = activeGridFrame;
            ActiveGridSurface = activeGridSurface;
            GridCellSize = gridCellSize;
            CustomSamplingAvailable = customSamplingAvailable;
            KeybindVersion = keybindVersion;
            ThemeVersion = themeVersion;
        }

        public readonly bool IsBuildCameraActive;
        public readonly PlacementEditState EditState;
        public readonly bool PrecisionOn;
        public readonly bool GridSnapOn;
        public readonly bool GridOverlayOn;
        public readonly GridFrame ActiveGridFrame;
        public readonly GridSurface ActiveGridSurface;
        public readonly float GridCellSize;
        public readonly bool CustomSamplingAvailable;
        public readonly int KeybindVersion;
        public readonly int ThemeVersion;

        /// <summary>
        /// Cell size uses Mathf.Approximately, so a float difference too small to count as a change
        /// does not force a redraw; every other field must match exactly.
        /// </summary>
        public bool Equals(PanelStateSnapshot other)
            => IsBuildCameraActive == other.IsBuildCameraActive
               && EditState == other.EditState
               && PrecisionOn == other.PrecisionOn
               && GridSnapOn == other.GridSnapOn
               && GridOverlayOn == other.GridOverlayOn
               && ActiveGridFrame == other.ActiveGridFrame
               && ActiveGridSurface == other.ActiveGridSurface
               && Mathf.Approximately(GridCellSize, other.GridCellSize)
               && CustomSamplingAvailable == other.CustomSamplingAvailable
               && KeybindVersion == other.KeybindVersion
               && ThemeVersion == other.ThemeVersion;
    }
}
