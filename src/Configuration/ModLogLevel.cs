namespace QuaraVel.Configuration;

/// <summary>
/// BepInEx log detail level of the mod.
/// </summary>
public enum ModLogLevel
{
    /// <summary>
    /// Silent.
    /// </summary>
    None,
    /// <summary>
    /// Startup and edits.
    /// </summary>
    Info,
    /// <summary>
    /// Detailed actions.
    /// </summary>
    Debug
}
