namespace QuaraVel.Core.State;

/// <summary>
/// Sets whether the persistent snap grid tracks world axes or the ghost's local axes.
/// </summary>
public enum GridFrame
{
    /// <summary>
    /// World-aligned grid that stays fixed regardless of rotation state.
    /// </summary>
    World,

    /// <summary>
    /// Grid aligned to the rotation state of the placement ghost.
    /// </summary>
    Local
}
