using QuaraVel.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.UI;

/// <summary>Base class for HUD panels that include a shared keycap and optional indicator column.</summary>
public abstract class HudKeymapPanel : HudPanelBase
{
    protected HudKeymapPanel(Transform parentTransform, string panelName, PanelLayoutSettings layoutSettings)
        : base(parentTransform, panelName, layoutSettings) { }

    /// <summary>Adds one keymap-backed HUD row.</summary>
    protected void AddKeymapRow(
        KeymapRowSetting setting,
        Func<string> getKeyText,
        Func<bool> isEnabled = null,
        Func<bool> isVisible = null,
        HudIndicator indicator = null,
        Func<string> getLabel = null,
        string label = null)
    {
        // An explicit label replaces the default "DisplayName:" text.
        HudLabelRow row = Panel.AddRow(label == null ? setting.DisplayName + ":" : label, false);
        // The row reads setting.ShowKeymap on every refresh, so toggling it needs no rebuild.
        _keymapRows.Add(new HudKeymapRow(row, setting.ShowKeymap, getKeyText, isEnabled, isVisible, indicator, getLabel));
    }

    /// <summary>Refreshes every height-consuming keymap row.</summary>
    protected void RefreshKeymapRows()
    {
        // Rows are refreshed in the order they were added.
        for (int i = 0; i < _keymapRows.Count; i++) _keymapRows[i].Refresh();
    }

    /// <summary>Adds current keymap row labels and values to the panel width candidate pool.</summary>
    protected void ObserveKeymapRowWidths()
    {
        // Disabled rows and rows with no content add no width candidates.
        for (int i = 0; i < _keymapRows.Count; i++) _keymapRows[i].ObserveWidths(Panel);
    }

    private readonly List<HudKeymapRow> _keymapRows = new(20);
}
