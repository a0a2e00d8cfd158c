namespace QuaraVel.Core.State;

/// <summary>
/// Sets whether translation steps and nudges are measured along local pitch/roll or world-space axes.
/// </summary>
public enum TranslationFrame
{
    /// <summary>
    /// The ghost's local pitch/roll frame after yaw.
    /// </summary>
    Local,
    /// <summary>
    /// Absolute world-space axes, independent of ghost orientation.
    /// </summary>
    World
}
