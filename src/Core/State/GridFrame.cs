namespace QuaraVel.Core.State;

/// <summary>
/// Sets whether the snap grid uses world axes or a local grid anchored to a placed piece.
/// </summary>
public enum GridFrame
{
    /// <summary>
    /// World-aligned grid that stays fixed regardless of rotation state.
    /// </summary>
    World,

    /// <summary>
    /// Grid anchored at a placed piece and turned to its yaw.
    /// </summary>
    Local
}
