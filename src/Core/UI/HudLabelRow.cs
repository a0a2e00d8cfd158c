/*
 * Holds the label and value text objects and layout elements of one dynamic two-column HUD row,
 * and writes to those objects only when the requested state differs from the current one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuaraVel.Core.UI;

/// <summary>
///     Composite reference for a dynamically constructed 2-column HUD row.
/// </summary>
public sealed class HudLabelRow
{
    public HudLabelRow(
        TextMeshProUGUI label,
        TextMeshProUGUI value,
        LayoutElement leftLayoutElement,
        LayoutElement rightLayoutElement,
        bool isSecondaryValue = false)
    {
        Label = label;
        Value = value;
        LeftLayoutElement = leftLayoutElement;
        RightLayoutElement = rightLayoutElement;
        IsSecondaryValue = isSecondaryValue;
    }

    public TextMeshProUGUI Label { get; }
    public TextMeshProUGUI Value { get; }
    public LayoutElement LeftLayoutElement { get; }
    public LayoutElement RightLayoutElement { get; }
    public bool IsSecondaryValue { get; }

    public void SetActive(bool active)
    {
        // Each side is toggled only when its active state differs.
        if (Label.gameObject.activeSelf != active) Label.gameObject.SetActive(active);
        if (Value.gameObject.activeSelf != active) Value.gameObject.SetActive(active);
    }

    public void SetText(string label, string value)
    {
        // An ordinal comparison skips assigning text that is already identical; the value goes
        // through the same check.
        if (!string.Equals(Label.text, label, StringComparison.Ordinal)) Label.text = label;
        SetValue(value);
    }

    public void SetValue(string value)
    {
        if (!string.Equals(Value.text, value, StringComparison.Ordinal)) Value.text = value;
    }
}
