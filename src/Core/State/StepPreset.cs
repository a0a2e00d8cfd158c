namespace QuaraVel.Core.State;

/// <summary>
/// Step magnitude applied by rotation and translation input.
/// </summary>
public enum StepPreset
{
    /// <summary>
    /// Smallest built-in rotation and translation increment.
    /// </summary>
    UltraFine,
    /// <summary>
    /// Second smallest built-in rotation and translation increment.
    /// </summary>
    ExtraFine,
    /// <summary>
    /// Middle-small built-in rotation and translation increment.
    /// </summary>
    Fine,
    /// <summary>
    /// Middle built-in rotation and translation increment.
    /// </summary>
    Standard,
    /// <summary>
    /// Largest built-in rotation and translation increment.
    /// </summary>
    Coarse
}
