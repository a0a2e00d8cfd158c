/*
 * Drives one two-column HUD row from a keycap and an optional indicator, shown only when the row
 * is enabled and visible and has something to show. Refresh writes the composed value, and
 * optionally a dynamic label, into the row. ObserveWidths feeds every indicator width sample to
 * the panel so the column can size for the widest state.
 */
using BepInEx.Configuration;
using System;

namespace QuaraVel.Core.UI;

/// <summary>Joins one keycap with an optional indicator column on a two-column HUD row. With both hidden the row is deactivated.</summary>
public sealed class HudKeymapRow
{
    public HudKeymapRow(
        HudLabelRow row,
        ConfigEntry<bool> showKeymap,
        Func<string> getKeyText,
        Func<bool> isEnabled,
        Func<bool> isVisible,
        HudIndicator indicator,
        Func<string> getLabel)
    {
        _row = row;
        _showKeymap = showKeymap;
        _getKeyText = getKeyText;
        // A missing predicate becomes a shared always-true delegate, so later calls need no null
        // checks.
        _isEnabled = isEnabled ?? Always;
        _isVisible = isVisible ?? Always;
        _indicator = indicator;
        _getLabel = getLabel;
    }

    private bool HasContent => _showKeymap.Value || _indicator != null;

    public void Refresh()
    {
        bool active = _isEnabled() && _isVisible() && HasContent;
        _row.SetActive(active);
        if (!active) return;

        string value = Compose(_indicator?.Text);
        if (_getLabel == null) _row.SetValue(value);
        else _row.SetText(_getLabel(), value);
    }

    public void ObserveWidths(HudPanelView panel)
    {
        // Visibility is not checked here, so an enabled row that is currently hidden still
        // reserves width.
        if (!_isEnabled() || !HasContent) return;

        string label = _row.Label.text;
        if (_indicator == null)
        {
            panel.ObserveSampleWidths(label, Compose(null));
            return;
        }

        Func<string>[] samples = _indicator.WidthSamples;
        for (int i = 0; i < samples.Length; i++) panel.ObserveSampleWidths(label, Compose(samples[i]()));
    }

    private string Compose(string indicatorText)
    {
        // With the keymap hidden, the value is the indicator text alone, or empty when there is no
        // indicator.
        if (!_showKeymap.Value) return indicatorText ?? string.Empty;
        string keycap = HudTheme.Keycap(_getKeyText());
        return indicatorText == null ? keycap : keycap + " " + indicatorText;
    }

    private static readonly Func<bool> Always = () => true;

    private readonly HudLabelRow _row;
    private readonly ConfigEntry<bool> _showKeymap;
    private readonly Func<string> _getKeyText;
    private readonly Func<bool> _isEnabled;
    private readonly Func<bool> _isVisible;
    private readonly HudIndicator _indicator;
    private readonly Func<string> _getLabel;
}
