using System;

namespace QuaraVel.Core.State;

/// <summary>
/// Identifies one or more active 3-axis rotation targets.
/// </summary>
[Flags]
public enum RotationAxis
{
    /// <summary>
    /// Each axis is its own bit, so axes combine with bitwise OR. For example, Yaw | Roll = 5, and
    /// None (0) means no axis is active.
    /// </summary>
    None  = 0,
    Yaw   = 1 << 0,
    Pitch = 1 << 1,
    Roll  = 1 << 2,
}
