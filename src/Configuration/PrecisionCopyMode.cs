namespace QuaraVel.Configuration;

/// <summary>
/// Interplay of the native and custom piece copy behavior.
/// </summary>
public enum PrecisionCopyMode
{
    /// <summary>
    /// A config file stores these by member name, so renaming a member loses saved values.
    /// </summary>
    SideBySide,
    OverrideNative,
    DisableNative,
    DisableCustom
}
