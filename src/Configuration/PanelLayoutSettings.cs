using BepInEx.Configuration;
using UnityEngine;

namespace QuaraVel.Configuration;

/// <summary>
/// Visibility, anchored offset, font size, and background settings of one HUD panel.
/// </summary>
public sealed class PanelLayoutSettings
{
    /// <summary>
    /// Binds the layout settings of a panel in the given section.
    /// </summary>
    public PanelLayoutSettings(
        ConfigSection section,
        string panelDescription,
        string anchorDescription,
        float defaultOffsetX,
        float defaultOffsetY,
        int defaultFontSize)
    {
        // The keys repeat for every panel. Only the section passed in keeps them apart, so each
        // panel needs its own section.
        Show = section.Client("ShowPanel", true,
            $"Displays the {panelDescription}.");

        // BepInEx clamps values outside the range, on load and on set. The wide range lets a panel
        // be pushed well away from its anchor.
        OffsetX = section.Client("OffsetX", defaultOffsetX,
            $"Horizontal offset in pixels from the {anchorDescription} for the {panelDescription}.",
            new AcceptableValueRange<float>(-5000f, 5000f));

        OffsetY = section.Client("OffsetY", defaultOffsetY,
            $"Vertical offset in pixels from the {anchorDescription} for the {panelDescription}.",
            new AcceptableValueRange<float>(-3000f, 3000f));

        FontSize = section.Client("FontSize", defaultFontSize,
            $"Font size in pixels for the {panelDescription}.",
            new AcceptableValueRange<int>(8, 32));

        // An alpha of 191 out of 255 is about 75% opacity. Every panel shares this background
        // default.
        BackgroundColor = section.Client<Color>("BackgroundColor", new Color32(20, 20, 20, 191),
            $"Background color and opacity for the {panelDescription}.");
    }

    public ConfigEntry<bool> Show { get; }
    public ConfigEntry<float> OffsetX { get; }
    public ConfigEntry<float> OffsetY { get; }
    public ConfigEntry<int> FontSize { get; }
    public ConfigEntry<Color> BackgroundColor { get; }

    /// <summary>
    /// Current panel offset from its anchor.
    /// </summary>
    public Vector2 Offset => new Vector2(OffsetX.Value, OffsetY.Value);
}
