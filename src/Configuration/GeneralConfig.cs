/*
 * Binds the top-level switches of the General section: eight bool toggles and a log level. Each is
 * exposed as a get-only ConfigEntry that is assigned once in the constructor. The bool toggles go
 * through the section's Synced helper, while LoggingLevel goes through Client, so the two kinds
 * are bound by different paths.
 */
using BepInEx.Configuration;

namespace QuaraVel.Configuration;

/// <summary>
/// High-level feature toggles for the mod.
/// </summary>
public sealed class GeneralConfig
{
    /// <summary>
    /// Binds all General section settings.
    /// </summary>
    public GeneralConfig(ConfigSection section)
    {
        // Defaults to true, like every toggle here except EnableExtendedAvatarReach and
        // ValidateStationRangeAtPieceLocation, which default to false.
        EnableMod = section.Synced("EnableMod", true,
            "Enables or disables QuaraVel.");

        EnablePrecision = section.Synced("EnablePrecision", true,
            "Enables precision placement, 3-axis rotation, nudging, ghost freeze, in-place piece edit, piece sampling, the gizmo, and the Precision panel.");

        EnableBuildCamera = section.Synced("EnableBuildCamera", true,
            "Enables the Build Camera, its spotlight, mist clearing, and item auto-pickup.");

        EnableGrid = section.Synced("EnableGrid", true,
            "Enables grid snapping and the grid overlay.");

        EnableInfoPanels = section.Synced("EnableInfoPanels", true,
            "Displays all HUD control and piece info panels (Global, Precision, Hover, and Placement). Disable to remove the panels and stop their updates.");

        EnableExtendedAvatarReach = section.Synced("EnableExtendedAvatarReach", false,
            "Extends player placement, repair, dismantle, and in-place edit reach to MaxBuildReachDistance.");

        ValidateStationRangeAtPieceLocation = section.Synced("ValidateStationRangeAtPieceLocation", false,
            "Checks crafting station build range at the target piece position instead of the player position during standard placement, repair, and dismantle. The Build Camera always uses the target piece position.");

        RequireHammerForHoverInspection = section.Synced("RequireHammerForHoverInspection", true,
            "Requires an equipped build tool to display the hovered piece info panel. Disable to show hovered piece info at all times.");

        // ModConfig.IsInfoLogging and IsDebugLogging test this value with >=, so they rely on the
        // ModLogLevel order None, Info, Debug. Info turns on only the Info check, and Debug turns
        // on both.
        LoggingLevel = section.Client("LoggingLevel", ModLogLevel.Info,
            "BepInEx log detail level (None = silent, Info = startup and edits, Debug = detailed actions).");
    }

    /// <summary>
    /// These properties have no setter, so each entry is fixed at construction. Code reads or
    /// writes its Value rather than replacing the entry.
    /// </summary>
    public ConfigEntry<bool> EnableMod { get; }
    public ConfigEntry<bool> EnablePrecision { get; }
    public ConfigEntry<bool> EnableBuildCamera { get; }
    public ConfigEntry<bool> EnableGrid { get; }
    public ConfigEntry<bool> EnableInfoPanels { get; }
    public ConfigEntry<bool> EnableExtendedAvatarReach { get; }
    public ConfigEntry<bool> ValidateStationRangeAtPieceLocation { get; }
    public ConfigEntry<bool> RequireHammerForHoverInspection { get; }
    public ConfigEntry<ModLogLevel> LoggingLevel { get; }
}
