/*
 * Turns keyboard shortcuts into display labels such as modifiers and main key joined by '+'.
 * Labels for config entries are cached per entry; ClearCache must be called after a binding
 * changes or the old label keeps being returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace QuaraVel.Utilities;

public static class KeyLabelFormatter {
    /// <summary>
    /// One builder is reused for every call and cleared each time, so each result is taken with
    /// ToString before returning.
    /// </summary>
    private static readonly StringBuilder SharedBuilder = new(64);
    private static readonly Dictionary<ConfigEntryBase, string> LabelCache = new(32);

    /// <summary>
    ///     Drops cached keybind labels so the next format call resolves from the bound ConfigEntry again.
    /// </summary>
    public static void ClearCache() {
        LabelCache.Clear();
    }

    public static string Format(ConfigEntry<KeyboardShortcut> entry) {
        if (LabelCache.TryGetValue(entry, out var cached)) return cached;
        var label = Format(entry.Value);
        LabelCache[entry] = label;
        return label;
    }

    public static string Format(KeyboardShortcut shortcut) {
        // A shortcut with no main key reads "Unbound", whatever its modifiers.
        if (shortcut.MainKey == KeyCode.None) return "Unbound";
        SharedBuilder.Clear();
        // Modifiers set to None are skipped, and '+' is only written between parts that exist.
        foreach (var modifier in shortcut.Modifiers)
            if (modifier != KeyCode.None) {
                if (SharedBuilder.Length > 0) SharedBuilder.Append('+');
                SharedBuilder.Append(FormatKeyCode(modifier));
            }

        if (SharedBuilder.Length > 0) SharedBuilder.Append('+');
        SharedBuilder.Append(FormatKeyCode(shortcut.MainKey));
        return SharedBuilder.ToString();
    }

    public static string FormatKeyCode(KeyCode keyCode) {
        // Shortens page keys, for example "Page Up" becomes "PgUp".
        return GetKeyDisplayName(keyCode).Replace("Page ", "Pg");
    }

    private static string GetKeyDisplayName(KeyCode keyCode) {
        var displayName = ZInput.KeyCodeToDisplayName(keyCode);
        // Falls back to the enum name when the game gives no name or an unresolved key code token;
        // other '$' tokens go through localization.
        if (string.IsNullOrEmpty(displayName) || displayName.StartsWith("$KeyCode", StringComparison.Ordinal)) return keyCode.ToString();
        return displayName[0] == '$' ? Localization.instance.Localize(displayName) : displayName;
    }
}
