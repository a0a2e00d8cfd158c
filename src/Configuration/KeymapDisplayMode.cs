namespace QuaraVel.Configuration;

/// <summary>
/// Selects the bindings that the HUD panels show.
/// </summary>
public enum KeymapDisplayMode
{
    /// <summary>
    /// Bindings of the input device in use.
    /// </summary>
    CurrentInput,
    /// <summary>
    /// Keyboard and mouse bindings.
    /// </summary>
    KeyboardOnly,
    /// <summary>
    /// Gamepad bindings.
    /// </summary>
    GamepadOnly,
    /// <summary>
    /// Keyboard and gamepad bindings side by side.
    /// </summary>
    BothAlways
}
