/*
 * Binds HUD settings across seven sections: shared HUD options, four panel layouts, per-row keymap
 * toggles for the Global and Precision legends, and the Hover and Placement piece info toggles.
 * Each layout comes from its own PanelLayoutSettings in its own section, so their identical key
 * names do not collide. Legend rows are bound by walking the GlobalKeymapRow and
 * PrecisionKeymapRow names and turning each into a spaced display name. The results go into arrays
 * that Get indexes by enum value. KeymapFlags then joins the bool entries of both legend sections,
 * Global first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;

namespace QuaraVel.Configuration;

/// <summary>
/// This config section contains general HUD defaults and toggles, anchored panel layouts, piece info toggles, and on-screen keymap legend settings.
/// These settings dictate how the controls and hover panels are arranged.
/// </summary>
public sealed class HudConfig
{
    // Per-row keymap display bindings, pre-bound by a single walk of each enum in display order.
    private readonly KeymapRowSetting[] _globalRows;
    private readonly KeymapRowSetting[] _precisionRows;

    /// <summary>
    /// Binds all HUD sections and panel settings using their respective config sections.
    /// </summary>
    public HudConfig(
        ConfigSection hud,
        ConfigSection globalPanel,
        ConfigSection globalLegend,
        ConfigSection precisionPanel,
        ConfigSection precisionLegend,
        ConfigSection hoverPanel,
        ConfigSection placementPanel)
    {
        // HUD defaults and keymap selector.
        ShowInfoPanelBackground = hud.Client("ShowInfoPanelBackground", true,
            "Draws a rounded background behind HUD panels. Disable to show text without panel backgrounds.");

        // Limited to 0.05–1 seconds. The default 0.25 refreshes the Hover and Placement panels
        // about four times a second, and the 0.05 floor caps that at twenty.
        InfoUpdateInterval = hud.Client("InfoUpdateInterval", 0.25f,
            "Seconds between updates on the Hover and Placement piece info panels.",
            new AcceptableValueRange<float>(0.05f, 1f));

        HideNativeCrosshairHealthBar = hud.Client("HideNativeCrosshairHealthBar", false,
            "Hides the base game crosshair piece health bar while the Hover panel shows piece health.");

        // Defaults to CurrentInput, which follows the device in use. The description ties gamepad
        // bindings to EnableGamepadControls in InputConfig.
        KeymapDisplay = hud.Client("KeymapDisplay", KeymapDisplayMode.CurrentInput,
            "Selects the bindings that the HUD panels show (CurrentInput = the input device in use, KeyboardOnly = keyboard and mouse, GamepadOnly = gamepad, BothAlways = keyboard and gamepad side by side). Gamepad bindings show only while EnableGamepadControls is on.");

        // Global panel and its keymap rows.
        GlobalPanelLayout = new PanelLayoutSettings(globalPanel,
            "Global controls panel", "bottom-right corner",
            defaultOffsetX: -380f, defaultOffsetY: 100f, defaultFontSize: 13);

        // Enum.GetNames lists names in ascending value order, and GlobalKeymapRow uses implicit
        // values 0 to 13. So array index i holds the row whose value is i, which is what Get
        // relies on.
        _globalRows = BindRows(globalLegend, "Global controls panel", Enum.GetNames(typeof(GlobalKeymapRow)));

        // Precision panel and its keymap rows.
        PrecisionPanelLayout = new PanelLayoutSettings(precisionPanel,
            "Precision controls panel", "bottom-right corner",
            defaultOffsetX: -40f, defaultOffsetY: 100f, defaultFontSize: 13);

        // Uses the same scheme for the 17 PrecisionKeymapRow names, values 0 to 16.
        _precisionRows = BindRows(precisionLegend, "Precision controls panel", Enum.GetNames(typeof(PrecisionKeymapRow)));

        // Runs after both BindRows calls, so the legend sections already hold their row toggles.
        // Global entries come first, then Precision.
        KeymapFlags = Join(globalLegend.All<bool>(), precisionLegend.All<bool>());

        // Hover panel and its individual piece info toggles.
        HoverPanelLayout = new PanelLayoutSettings(hoverPanel,
            "hovered piece info panel", "crosshair",
            defaultOffsetX: 225f, defaultOffsetY: -30f, defaultFontSize: 13);

        ShowHoverName = hoverPanel.Client("ShowHoverName", true,
            "Displays the name of the hovered piece.");

        ShowHoverPrefab = hoverPanel.Client("ShowHoverPrefab", false,
            "Displays the internal prefab ID of the hovered piece.");

        ShowHoverHealth = hoverPanel.Client("ShowHoverHealth", true,
            "Displays current health, max health, and health percentage of the hovered piece.");

        ShowHoverSupport = hoverPanel.Client("ShowHoverSupport", true,
            "Displays structural support and stability percentage of the hovered piece.");

        ShowHoverEuler = hoverPanel.Client("ShowHoverEuler", true,
            "Displays rotation angles in degrees of the hovered piece.");

        ShowHoverQuaternion = hoverPanel.Client("ShowHoverQuaternion", false,
            "Displays Quaternion rotation values (x, y, z, w) of the hovered piece.");

        // Placement panel and its individual piece info toggles.
        PlacementPanelLayout = new PanelLayoutSettings(placementPanel,
            "active placement piece info panel", "crosshair",
            defaultOffsetX: -110f, defaultOffsetY: -150f, defaultFontSize: 13);

        ShowGhostName = placementPanel.Client("ShowGhostName", true,
            "Displays the name of the active placement ghost or edited piece.");

        ShowGhostPrefab = placementPanel.Client("ShowGhostPrefab", false,
            "Displays the internal prefab ID of the active placement ghost or edited piece.");

        ShowGhostEuler = placementPanel.Client("ShowGhostEuler", true,
            "Displays rotation angles in degrees of the active placement ghost or edited piece.");

        ShowGhostQuaternion = placementPanel.Client("ShowGhostQuaternion", false,
            "Displays Quaternion rotation values (x, y, z, w) of the active placement ghost or edited piece.");

        ShowGhostDistance = placementPanel.Client("ShowGhostDistance", true,
            "Displays distance in meters from the player to the target placement position.");

        ShowGhostWorldPosition = placementPanel.Client("ShowGhostWorldPosition", false,
            "Displays world coordinates (X, Y, Z) of the active placement ghost or edited piece.");
    }

    public ConfigEntry<bool> ShowInfoPanelBackground { get; }
    public ConfigEntry<float> InfoUpdateInterval { get; }
    public ConfigEntry<bool> HideNativeCrosshairHealthBar { get; }
    public ConfigEntry<KeymapDisplayMode> KeymapDisplay { get; }

    /// <summary>
    /// Each layout owns a separate section, so its ShowPanel, OffsetX, OffsetY, FontSize and
    /// BackgroundColor keys repeat per panel without clashing. Only the default offsets differ; all
    /// four panels use font size 13.
    /// </summary>
    public PanelLayoutSettings GlobalPanelLayout { get; }
    public PanelLayoutSettings PrecisionPanelLayout { get; }

    /// <summary>
    /// The keymap-row toggles from each controls panel legend, in display order.
    /// </summary>
    public IReadOnlyList<ConfigEntry<bool>> KeymapFlags { get; }

    public PanelLayoutSettings HoverPanelLayout { get; }
    public ConfigEntry<bool> ShowHoverName { get; }
    public ConfigEntry<bool> ShowHoverPrefab { get; }
    public ConfigEntry<bool> ShowHoverHealth { get; }
    public ConfigEntry<bool> ShowHoverSupport { get; }
    public ConfigEntry<bool> ShowHoverEuler { get; }
    public ConfigEntry<bool> ShowHoverQuaternion { get; }

    public PanelLayoutSettings PlacementPanelLayout { get; }
    public ConfigEntry<bool> ShowGhostName { get; }
    public ConfigEntry<bool> ShowGhostPrefab { get; }
    public ConfigEntry<bool> ShowGhostEuler { get; }
    public ConfigEntry<bool> ShowGhostQuaternion { get; }
    public ConfigEntry<bool> ShowGhostDistance { get; }
    public ConfigEntry<bool> ShowGhostWorldPosition { get; }

    /// <summary>
    /// Keymap-display setting for a Global panel row.
    /// </summary>
    public KeymapRowSetting Get(GlobalKeymapRow row) => _globalRows[(int)row];

    /// <summary>
    /// Keymap-display setting for a Precision panel row.
    /// </summary>
    public KeymapRowSetting Get(PrecisionKeymapRow row) => _precisionRows[(int)row];

    /// <summary>
    /// Binds one bool entry per name, default true, keyed by the raw enum name and shown under its
    /// spaced display name. It returns them in the order given. For "ResetAllAxes" the key stays
    /// ResetAllAxes and the display name becomes Reset All Axes.
    /// </summary>
    private static KeymapRowSetting[] BindRows(ConfigSection section, string panelDescription, string[] rowNames)
    {
        // Sized to the name count so each row has exactly one slot; an empty name array yields an
        // empty array.
        KeymapRowSetting[] rows = new KeymapRowSetting[rowNames.Length];

        for (int i = 0; i < rowNames.Length; i++)
        {
            string dispName = ToDisplayName(rowNames[i]);

            // The description and DispName both use the spaced name, while the config key keeps
            // the enum name so saved values match the member.
            ConfigEntry<bool> entry = section.Client(rowNames[i], true,
                $"Displays the key binding on the {dispName} row of the {panelDescription}. " +
                "A status or value on the row stays visible. A row that shows only a key binding is removed.",
                tags: new ConfigurationManagerAttributes { DispName = dispName });

            rows[i] = new KeymapRowSetting(dispName, entry);
        }

        return rows;
    }

    // Splits an enum member name on capitals, turning "BuildCamera" into "Build Camera".
    private static string ToDisplayName(string rowName)
    {
        // The extra 4 is only initial capacity; StringBuilder grows if more spaces are inserted.
        var builder = new StringBuilder(rowName.Length + 4);

        for (int i = 0; i < rowName.Length; i++)
        {
            // Skipping index 0 keeps a leading capital from getting a space. Each later capital
            // gets one, so consecutive capitals split too: "ABC" becomes "A B C".
            if (i > 0 && char.IsUpper(rowName[i]))
            {
                builder.Append(' ');
            }

            builder.Append(rowName[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Copies both lists into a new List with exact capacity, first then second. Later changes to
    /// the source lists are not reflected in the result.
    /// </summary>
    private static List<ConfigEntry<bool>> Join(
        IReadOnlyList<ConfigEntry<bool>> first,
        IReadOnlyList<ConfigEntry<bool>> second)
    {
        List<ConfigEntry<bool>> all = new List<ConfigEntry<bool>>(first.Count + second.Count);
        all.AddRange(first);
        all.AddRange(second);
        return all;
    }
}

/// <summary>
/// Config rows shown on the Global controls panel, in display order.
/// </summary>
public enum GlobalKeymapRow
{
    /// <summary>
    /// Members take implicit values 0 to 13, matching the array built from Enum.GetNames. Explicit
    /// or gapped values would make Get index the wrong row or run past the end.
    /// </summary>
    Precision,
    BuildCamera,
    FreezeGhost,
    SamplePiece,
    SampleRotation,
    SampleBoth,
    EditPiece,
    CommitEdit,
    CancelEdit,
    GridSnap,
    GridOverlay,
    GridFrame,
    GridSurface,
    GridSize
}

/// <summary>
/// Config rows shown on the Precision controls panel, in display order.
/// </summary>
public enum PrecisionKeymapRow
{
    /// <summary>
    /// Implicit values 0 to 16 line up with _precisionRows in the same way.
    /// </summary>
    StepPreset,
    AdjustStep,
    ResetStep,
    RotationFrame,
    RoofMode,
    Rotate,
    YawAxis,
    PitchAxis,
    RollAxis,
    ResetAxis,
    ResetAllAxes,
    MirrorRotation,
    FlipAxis,
    NudgeFrame,
    Nudge,
    ResetNudge,
    ResetSettings
}
