namespace QuaraVel.Core.State;

/// <summary>
/// Identifies the active placement and edit mode of the build session.
/// </summary>
public enum PlacementEditState
{
    /// <summary>
    /// Standard normal placement mode.
    /// </summary>
    Normal,

    /// <summary>
    /// Ghost is frozen in place but can still be rotated and aligned.
    /// </summary>
    GhostFrozen,

    /// <summary>
    /// Existing piece is actively being edited.
    /// </summary>
    InPlaceEdit
}
