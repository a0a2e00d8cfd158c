/*
 * Builds the HUD text that shows keyboard and/or gamepad bindings for build actions, rotation and
 * the three nudge pairs. The devices shown depend on the gamepad-controls toggle, the keymap
 * display mode and, in CurrentInput mode, live gamepad activity. Gamepad labels and the nudge
 * labels are cached. Config changes, input-layout changes and a detected device switch all run
 * InvalidateCache, which clears every cache and bumps KeybindVersion, so callers can compare
 * versions to know when to re-query. Theme changes clear only the nudge labels. Cleanup undoes the
 * subscriptions Initialize makes.
 */
using BepInEx.Configuration;
using QuaraVel.Configuration;
using QuaraVel.Core.Input;
using QuaraVel.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Jotunn.Managers.InputManager;

namespace QuaraVel.Core.UI;

/// <summary>
///     Formats resolved keyboard and gamepad bindings for HUD display. Keyboard labels live in
///     <see cref="QuaraVel.Utilities.KeyLabelFormatter"/>.
/// </summary>
public static class HudKeybindFormatter
{
    /// <summary>Monotonically increasing value changed when configured key labels or the shown device change.</summary>
    public static int KeybindVersion
    {
        // IsGamepadShown can flip in CurrentInput mode when gamepad activity changes, and no
        // subscription here tracks that, so each read compares it against the snapshot taken at
        // the last invalidation.
        get
        {
            // Switching between keyboard and gamepad changes every label, so it takes the full
            // invalidation path as well.
            if (_gamepadShown != IsGamepadShown) InvalidateCache();
            return _keybindVersion;
        }
    }

    /// <summary>
    /// Only InvalidateCache changes this, always by incrementing it, so a changed value means every
    /// cached label was dropped.
    /// </summary>
    private static int _keybindVersion;
    /// <summary>
    /// Device state at the last invalidation; the version getter compares it with the live value.
    /// </summary>
    private static bool _gamepadShown;

    /// <summary>Subscribes every configured shortcut source to the shared cache invalidation path.</summary>
    public static void Initialize()
    {
        // Unsubscribing first means calling Initialize again does not add a second copy of each
        // handler.
        Cleanup();

        IReadOnlyList<BuildAction> buildActions = BuildActions.All;
        for (int i = 0; i < buildActions.Count; i++)
        {
            // Only actions with a key have a Key entry to watch; Cleanup applies the same HasKey
            // test so the two loops stay symmetric.
            if (buildActions[i].HasKey) buildActions[i].Key.SettingChanged += OnShortcutSettingChanged;
        }

        IReadOnlyList<ConfigEntry<GamepadButton>> buttons = ModConfig.Input.AllButtons;
        for (int i = 0; i < buttons.Count; i++) buttons[i].SettingChanged += OnShortcutSettingChanged;

        IReadOnlyList<ConfigEntry<bool>> keymapFlags = ModConfig.Hud.KeymapFlags;
        for (int i = 0; i < keymapFlags.Count; i++) keymapFlags[i].SettingChanged += OnShortcutSettingChanged;

        ModConfig.Input.EnableGamepadControls.SettingChanged += OnShortcutSettingChanged;
        ModConfig.Hud.KeymapDisplay.SettingChanged += OnShortcutSettingChanged;
        // Layout changes alter the rotate chord and button labels, so they take the full
        // invalidation path.
        ZInput.OnInputLayoutChanged += InvalidateCache;
        // Nudge labels embed theme arrow colors and the theme pipe separator, so a theme change
        // only needs to rebuild them.
        HudTheme.ThemeChanged += ClearFormattedNudgeLabels;

        // Takes the first device snapshot and drops any labels formatted before the subscriptions
        // existed.
        InvalidateCache();
    }

    /// <summary>Releases every HUD subscription and clears the gamepad label cache.</summary>
    public static void Cleanup()
    {
        HudTheme.ThemeChanged -= ClearFormattedNudgeLabels;
        ZInput.OnInputLayoutChanged -= InvalidateCache;
        ModConfig.Hud.KeymapDisplay.SettingChanged -= OnShortcutSettingChanged;
        ModConfig.Input.EnableGamepadControls.SettingChanged -= OnShortcutSettingChanged;

        IReadOnlyList<ConfigEntry<bool>> keymapFlags = ModConfig.Hud.KeymapFlags;
        for (int i = 0; i < keymapFlags.Count; i++) keymapFlags[i].SettingChanged -= OnShortcutSettingChanged;

        IReadOnlyList<ConfigEntry<GamepadButton>> buttons = ModConfig.Input.AllButtons;
        for (int i = 0; i < buttons.Count; i++) buttons[i].SettingChanged -= OnShortcutSettingChanged;

        IReadOnlyList<BuildAction> buildActions = BuildActions.All;
        for (int i = 0; i < buildActions.Count; i++)
        {
            if (buildActions[i].HasKey) buildActions[i].Key.SettingChanged -= OnShortcutSettingChanged;
        }

        // Leaves the nudge labels and the version untouched.
        GamepadLabelCache.Clear();
    }

    /// <summary>Formats one build action in modern labels.</summary>
    public static string Format(BuildAction action)
    {
        // A hidden device yields null, and JoinDevices drops that side.
        string keyboard = IsKeyboardShown ? KeyLabelFormatter.Format(action.Key) : null;
        string gamepad = IsGamepadShown ? GetGamepadLabel(action) : null;
        return JoinDevices(keyboard, gamepad);
    }

    /// <summary>Formats two build actions in modern labels.</summary>
    public static string FormatPair(BuildAction first, BuildAction second)
    {
        string keyboard = IsKeyboardShown ? JoinPair(KeyLabelFormatter.Format(first.Key), KeyLabelFormatter.Format(second.Key)) : null;
        string gamepad = IsGamepadShown ? JoinPair(GetGamepadLabel(first), GetGamepadLabel(second)) : null;
        return JoinDevices(keyboard, gamepad);
    }

    /// <summary>Formats the current keyboard or gamepad rotation chord.</summary>
    public static string FormatRotate()
    {
        // Keyboard rotation is fixed text, with no lookup or cache.
        string keyboard = IsKeyboardShown ? "Scroll" : null;
        string gamepad = IsGamepadShown ? FormatGamepadRotate() : null;
        return JoinDevices(keyboard, gamepad);
    }

    /// <summary>
    /// The switch binds tighter than &amp;&amp;, so with gamepad controls off this is false in
    /// every mode. Otherwise KeyboardOnly hides the gamepad, CurrentInput follows gamepad activity
    /// and any other mode shows it.
    /// </summary>
    private static bool IsGamepadShown => ModConfig.Input.EnableGamepadControls.Value && ModConfig.Hud.KeymapDisplay.Value switch
    {
        KeymapDisplayMode.CurrentInput => GamepadChordLayer.IsGamepadActive,
        KeymapDisplayMode.KeyboardOnly => false,
        _ => true
    };

    /// <summary>
    /// The keyboard shows whenever the gamepad is hidden, so at least one device is always
    /// selected; only BothAlways shows both.
    /// </summary>
    private static bool IsKeyboardShown => ModConfig.Hud.KeymapDisplay.Value == KeymapDisplayMode.BothAlways || !IsGamepadShown;

    private static string GetGamepadLabel(BuildAction action)
    {
        // Entries last until InvalidateCache or Cleanup clears the dictionary.
        if (GamepadLabelCache.TryGetValue(action, out string cached)) return cached;
        string formatted = FormatGamepad(action);
        GamepadLabelCache[action] = formatted;
        return formatted;
    }

    private static string FormatGamepad(BuildAction action)
    {
        // Commit and cancel use fixed game buttons instead of the layer chord.
        if (ReferenceEquals(action, BuildActions.CommitPieceEdit)) return GamepadButtonMap.GetButtonLabel("JoyPlace");
        if (ReferenceEquals(action, BuildActions.CancelPieceEdit)) return GamepadButtonMap.GetButtonLabel("JoyRemove");

        BuildAction buttonSource = action.GamepadStandIn ?? action;
        string layerLabel = GamepadButtonMap.GetButtonLabel(ModConfig.Input.LayerButton.Value);
        // With a button the label is the chord, for example layer "LB" and button "A" give "LB+A".
        // Without a button it is a wheel glyph before the layer label, and the bold tags are
        // closed and reopened around the glyph.
        return buttonSource.GamepadButton is { } button
            ? layerLabel + "+" + GamepadButtonMap.GetButtonLabel(button.Value)
            : "</b>🛞<b> " + layerLabel;
    }

    private static string FormatGamepadRotate()
    {
        string rotateLabel = GamepadButtonMap.GetButtonLabel("JoyRotate");
        // A non-default layout lists the two rotate buttons separated by a pipe; the default
        // layout pairs the rotate button with the right stick.
        return ZInput.InputLayout != InputLayout.Default
            ? rotateLabel + HudTheme.PipeSeparator + GamepadButtonMap.GetButtonLabel("JoyRotateRight")
            : rotateLabel + "+" + GamepadButtonMap.GetPathLabel("<Gamepad>/rightStick");
    }

    /// <summary>
    ///     Formats the two triangle-shaped arrow keycaps on each side of a nudge pair. The arrow color signals the axis while the keybind carries the function.
    /// </summary>
    private static string FormatNudgePair(BuildAction firstAction, string firstGlyph, BuildAction secondAction, string secondGlyph, string arrowColorHex)
    {
        // For example, hex "#FF0000" and glyph "▲" give "<color=#FF0000>▲</color>", placed after
        // each binding.
        string firstArrow = "<color=" + arrowColorHex + ">" + firstGlyph + "</color>";
        string secondArrow = "<color=" + arrowColorHex + ">" + secondGlyph + "</color>";
        string keyboard = IsKeyboardShown ? JoinPair(KeyLabelFormatter.Format(firstAction.Key) + " " + firstArrow, KeyLabelFormatter.Format(secondAction.Key) + " " + secondArrow) : null;
        string gamepad = IsGamepadShown ? JoinPair(GetGamepadLabel(firstAction) + " " + firstArrow, GetGamepadLabel(secondAction) + " " + secondArrow) : null;
        return JoinDevices(keyboard, gamepad);
    }

    private static string JoinPair(string firstLabel, string secondLabel)
    {
        // For example, "W" and "S" give "W", the theme pipe separator, then "S".
        return firstLabel + HudTheme.PipeSeparator + secondLabel;
    }

    private static string JoinDevices(string keyboardText, string gamepadText)
    {
        // Returns null only when both sides are null.
        if (keyboardText == null) return gamepadText;
        return gamepadText == null ? keyboardText : keyboardText + HudTheme.VerticalEllipsisSeparator + gamepadText;
    }

    private static void OnShortcutSettingChanged(object sender, EventArgs eventArgs)
    {
        InvalidateCache();
    }

    private static void ClearFormattedNudgeLabels()
    {
        _cachedForwardNudgeLabel = null;
        _cachedSideNudgeLabel = null;
        _cachedVerticalNudgeLabel = null;
    }

    private static void InvalidateCache()
    {
        // Caches are cleared before the version increments, so a caller that sees the new version
        // never reads a stale label.
        KeyLabelFormatter.ClearCache();
        GamepadLabelCache.Clear();
        ClearFormattedNudgeLabels();
        // Refreshing the snapshot stops the version getter from invalidating again on its next
        // read.
        _gamepadShown = IsGamepadShown;
        _keybindVersion++;
    }

    /// <summary>
    /// Keyed by action. The initial capacity of 40 only presizes the dictionary.
    /// </summary>
    private static readonly Dictionary<BuildAction, string> GamepadLabelCache = new(40);
    private static string _cachedForwardNudgeLabel;
    private static string _cachedSideNudgeLabel;
    private static string _cachedVerticalNudgeLabel;

    /// <summary>Builds (and caches until the next cache invalidation) the forward/backward nudge label.</summary>
    public static string FormatForwardNudge() => _cachedForwardNudgeLabel ??= FormatNudgePair(BuildActions.NudgeForward, "▲", BuildActions.NudgeBackward, "▼", HudTheme.ArrowForwardHex);

    /// <summary>Builds (and caches until the next cache invalidation) the left/right nudge label.</summary>
    public static string FormatSideNudge() => _cachedSideNudgeLabel ??= FormatNudgePair(BuildActions.NudgeLeft, "◀", BuildActions.NudgeRight, "▶", HudTheme.ArrowRightHex);

    /// <summary>Builds (and caches until the next cache invalidation) the up/down nudge label.</summary>
    public static string FormatVerticalNudge() => _cachedVerticalNudgeLabel ??= FormatNudgePair(BuildActions.NudgeUp, "△", BuildActions.NudgeDown, "▽", HudTheme.ArrowUpHex);
}
