using BepInEx.Configuration;

namespace QuaraVel.Configuration;

/// <summary>
/// Display name and keymap visibility toggle of one controls panel row.
/// </summary>
public record struct KeymapRowSetting(string DisplayName, ConfigEntry<bool> ShowKeymap);
