using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Managers;
using QuaraVel.Core.Input;

namespace QuaraVel.Configuration;

/// <summary>
/// This configuration section manages key and mouse bindings alongside gamepad bindings.
/// </summary>
public sealed class InputConfig
{
    /// <summary>
    /// Initializes and binds all input settings to their respective configuration sections.
    /// </summary>
    public InputConfig(ConfigSection keyboard, ConfigSection gamepad)
    {
        // Keyboard and mouse entries are bound by BuildActions, not declared in this class.
        BuildActions.BindConfig(keyboard);

        EnableGamepadControls = gamepad.Client("EnableGamepadControls", true,
            "Enables gamepad controls in build mode. Keyboard and mouse bindings stay active.",
            tags: new ConfigurationManagerAttributes { DispName = "Enable Gamepad Controls" });

        // Tapping this button opens the radial menu. Holding it switches the other gamepad buttons
        // to the bindings in this section.
        LayerButton = gamepad.Client("LayerButton", InputManager.GamepadButton.ButtonWest,
            "Layer button for build mode. Hold it and press another button to use the bindings in this section. Tap it to open the build radial menu.",
            tags: new ConfigurationManagerAttributes { DispName = "Layer Button" });

        BuildActions.BindGamepadConfig(gamepad);
        // Read after BindGamepadConfig, so the list holds LayerButton plus every button
        // BuildActions bound. EnableGamepadControls is a bool, so this typed query leaves it out.
        AllButtons = gamepad.All<InputManager.GamepadButton>();
    }

    // Controller bindings.
    public ConfigEntry<bool> EnableGamepadControls { get; }
    public ConfigEntry<InputManager.GamepadButton> LayerButton { get; }
    public IReadOnlyList<ConfigEntry<InputManager.GamepadButton>> AllButtons { get; }
}

/// <summary>
/// Graphical grid rendering style.
/// </summary>
public enum GridStyle
{
    /// <summary>
    /// 2D lines covering the ground plane.
    /// </summary>
    Wireframe,
    /// <summary>
    /// 3D planes covering the X and Z axes.
    /// </summary>
    Ribbon
}
