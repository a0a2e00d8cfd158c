using BepInEx.Configuration;
using ConditionalConfigSync;

namespace QuaraVel.Configuration;

/// <summary>
/// Central access point for config instances.
/// </summary>
public static class ModConfig
{
    /// <summary>
    /// Shared conditional sync instance for all config entries, coordinating client-server configuration synchronization.
    /// </summary>
    public static ConfigSync ConfigSync { get; private set; } = null!;

    /// <summary>
    /// Gets the general configuration instance.
    /// </summary>
    public static GeneralConfig General { get; private set; } = null!;

    /// <summary>
    /// Gets the build configuration instance.
    /// </summary>
    public static BuildConfig Build { get; private set; } = null!;

    /// <summary>
    /// Gets the HUD configuration instance.
    /// </summary>
    public static HudConfig Hud { get; private set; } = null!;

    /// <summary>
    /// Gets the Input configuration instance.
    /// </summary>
    public static InputConfig Input { get; private set; } = null!;

    /// <summary>
    /// Gets the HUD colors configuration instance.
    /// </summary>
    public static HudColorConfig HudColors { get; private set; } = null!;

    /// <summary>
    /// Indicates whether information logging is enabled, which occurs on Info and Debug log levels.
    /// </summary>
    public static bool IsInfoLogging => General.LoggingLevel.Value >= ModLogLevel.Info;

    /// <summary>
    /// Indicates whether debug logging is enabled, which occurs on the Debug log level.
    /// </summary>
    public static bool IsDebugLogging => General.LoggingLevel.Value >= ModLogLevel.Debug;

    /// <summary>
    /// Initializes each section and persists the configuration file.
    /// </summary>
    public static void Initialize(ConfigFile config)
    {
        // Suppress background writes until all bindings are registered. Save once at the end instead.
        config.SaveOnConfigSet = false;

        // Created before any section below, because their constructors bind server-synced entries.
        // Clients below 2.0.0 fall outside the accepted version range.
        ConfigSync = new ConfigSync("brimetix.QuaraVel")
        {
            DisplayName = "QuaraVel",
            CurrentVersion = VersionInfo.Version,
            MinimumRequiredVersion = Plugin.MinimumCompatibleVersion,
            ModRequired = false,
            ModRequirementMode = ModRequirementMode.AllClients
        };

        // Bound first. IsInfoLogging and IsDebugLogging read General.LoggingLevel, so any logging
        // while later sections bind needs General assigned.
        General = new GeneralConfig(new ConfigSection(config, "General"));

        // Each section name is a heading in the config file. Renaming one moves its entries under
        // the new heading, and saved values stay behind under the old name.
        Build = new BuildConfig(
            new ConfigSection(config, "Precision Settings"),
            new ConfigSection(config, "Gizmo Settings"),
            new ConfigSection(config, "Grid Settings"),
            new ConfigSection(config, "Build Camera"),
            new ConfigSection(config, "Build Camera Light"),
            new ConfigSection(config, "Build Camera Extras"));

        Hud = new HudConfig(
            new ConfigSection(config, "HUD & Info Panels"),
            new ConfigSection(config, "Global Panel"),
            new ConfigSection(config, "Global Panel Legend"),
            new ConfigSection(config, "Precision Panel"),
            new ConfigSection(config, "Precision Panel Legend"),
            new ConfigSection(config, "Hover Panel"),
            new ConfigSection(config, "Placement Panel"));

        // BuildActions binds the keyboard entries into the first section and the gamepad entries
        // into the second.
        Input = new InputConfig(
            new ConfigSection(config, "Keyboard & Mouse Bindings"),
            new ConfigSection(config, "Gamepad Bindings"));

        HudColors = new HudColorConfig(new ConfigSection(config, "HUD Colors"));

        // One save writes every binding registered above, including defaults for entries new to
        // this file.
        config.Save();
        // Turned back on only after the save, so later value changes are written out again as they
        // happen.
        config.SaveOnConfigSet = true;
    }
}

/// <summary>
/// Rendering style of the rotation gizmo.
/// </summary>
public enum GizmoStyle
{
    /// <summary>
    /// Rings and arrows drawn as unlit line meshes.
    /// </summary>
    ProceduralWireframe,
    /// <summary>
    /// Rings and arrows drawn as solid tube meshes.
    /// </summary>
    Solid,
    /// <summary>
    /// Gizmo not rendered.
    /// </summary>
    Disabled,
}
