namespace QuaraVel.Core.State;

/// <summary>
/// Sets whether translation steps and nudges are measured along the target's own axes or world-space axes.
/// </summary>
public enum TranslationFrame
{
    /// <summary>
    /// The target's own axes, following its full rotation.
    /// </summary>
    Local,
    /// <summary>
    /// Absolute world-space axes, independent of ghost orientation.
    /// </summary>
    World
}
