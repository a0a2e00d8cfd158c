namespace QuaraVel.Core.State;

/// <summary>
/// Sets whether a rotation step operates on the active ghost's frame or the absolute world.
/// </summary>
public enum RotationFrame
{
    /// <summary>
    /// Operates relative to world space.
    /// </summary>
    World,

    /// <summary>
    /// Operates relative to the piece's local space.
    /// </summary>
    Local
}
