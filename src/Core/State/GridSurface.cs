namespace QuaraVel.Core.State;

/// <summary>
/// Defines whether grid snapping and rotation evaluation occur on the terrain or the top surface of an existing piece.
/// </summary>
public enum GridSurface
{
    /// <summary>
    /// Standard terrain placement surface.
    /// </summary>
    Terrain,

    /// <summary>
    /// Top surface of an existing child piece.
    /// </summary>
    Flat
}
