namespace QuaraVel.Core.State;

/// <summary>
/// Defines whether the grid overlay follows the terrain or lies on a flat plane.
/// </summary>
public enum GridSurface
{
    /// <summary>
    /// Standard terrain placement surface.
    /// </summary>
    Terrain,

    /// <summary>
    /// Flat plane at the configured flat grid height.
    /// </summary>
    Flat
}
