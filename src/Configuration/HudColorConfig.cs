/*
 * Binds twenty-one HUD text colors in one section. They fall into four groups: header and row
 * text, ON/OFF and mode indicators, step preset indicators, and health and stability levels. Each
 * is bound through the section's Client helper with a default. The whole set is then gathered into
 * All for callers that handle the colors as a group. The properties are get-only and set once in
 * the constructor.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace QuaraVel.Configuration;

/// <summary>
/// This config section defines colors for HUD panel headers, rows, and status indicators.
/// </summary>
public sealed class HudColorConfig
{
    /// <summary>
    /// Binds the colors.
    /// </summary>
    public HudColorConfig(ConfigSection section)
    {
        // Panel header and row text colors.
        HudHeaderColor = section.Client("HudHeaderColor", Color.white,
            "Text color for floating panel headers (Global and Precision).");

        // The explicit Color type argument makes the entry a Color even though the default is a
        // Color32. Unity converts the byte channels to 0–1 floats, so (255, 201, 38, 255) becomes
        // about (1, 0.788, 0.149, 1).
        HudLabelColor = section.Client<Color>("HudLabelColor", new Color32(255, 201, 38, 255),
            "Text color for row labels on the left side of HUD panels.");

        // Color.white is already a Color, so no type argument is needed here or for the header and
        // Standard step defaults.
        HudPrimaryValueColor = section.Client("HudPrimaryValueColor", Color.white,
            "Primary text color for keybind labels and active values on HUD panels.");

        HudSecondaryValueColor = section.Client<Color>("HudSecondaryValueColor", new Color32(207, 214, 220, 255),
            "Secondary text color for piece names, coordinates, angles, measurements, and default frame labels.");

        HudBracketColor = section.Client<Color>("HudBracketColor", new Color32(128, 128, 128, 255),
            "Color for keycap brackets, measurement parentheses, and value separators on HUD panels.");

        // Toggle status indicators (ON / OFF).
        HudStatusOnColor = section.Client<Color>("HudStatusOnColor", new Color32(118, 255, 3, 255),
            "Text color for standard ON toggle indicators on HUD panels.");

        HudStatusOffColor = section.Client<Color>("HudStatusOffColor", new Color32(255, 82, 82, 255),
            "Text color for OFF toggle indicators on HUD panels.");

        HudBuildCameraOnColor = section.Client<Color>("HudBuildCameraOnColor", new Color32(0, 229, 255, 255),
            "Text color for the Build Camera ON indicator on the Global panel.");

        HudGhostFreezeOnColor = section.Client<Color>("HudGhostFreezeOnColor", new Color32(224, 64, 251, 255),
            "Text color for the Freeze Ghost ON indicator on the Global panel.");

        // Shares its default (128, 216, 255) with HudFineStepColor, but the two are separate
        // entries and can be changed independently.
        HudActiveFrameColor = section.Client<Color>("HudActiveFrameColor", new Color32(128, 216, 255, 255),
            "Text color for non-default frame and surface indicators (Local rotation, World nudge, and Flat surface).");

        // Precision step indicators.
        HudUltraFineStepColor = section.Client<Color>("HudUltraFineStepColor", new Color32(68, 138, 255, 255),
            "Text color for the UltraFine step preset indicators on the Precision panel.");

        // There is one entry per StepPreset member, UltraFine through Coarse, plus one for the
        // Custom multiplier, which is not a StepPreset member.
        HudExtraFineStepColor = section.Client<Color>("HudExtraFineStepColor", new Color32(64, 196, 255, 255),
            "Text color for the ExtraFine step preset indicators on the Precision panel.");

        HudFineStepColor = section.Client<Color>("HudFineStepColor", new Color32(128, 216, 255, 255),
            "Text color for the Fine step preset indicators on the Precision panel.");

        HudStandardStepColor = section.Client("HudStandardStepColor", Color.white,
            "Text color for the Standard step preset indicators on the Precision panel.");

        HudCoarseStepColor = section.Client<Color>("HudCoarseStepColor", new Color32(255, 171, 64, 255),
            "Text color for the Coarse step preset indicators on the Precision panel.");

        HudCustomStepColor = section.Client<Color>("HudCustomStepColor", new Color32(234, 128, 252, 255),
            "Text color for the Custom step multiplier indicator on the Precision panel.");

        // Piece health and stability evaluations.
        HudMaxHealthColor = section.Client<Color>("HudMaxHealthColor", new Color32(250, 250, 250, 255),
            "Text color for maximum piece health on the Hover panel.");

        // The Hover panel thresholds named in these descriptions (100%, 50%, 25% and below) appear
        // only as text here; this class holds no percentage logic.
        HudHealthHighColor = section.Client<Color>("HudHealthHighColor", new Color32(156, 204, 101, 255),
            "Text color for full (100%) piece health on the Hover panel.");

        HudStabilityHighColor = section.Client<Color>("HudStabilityHighColor", new Color32(100, 181, 246, 255),
            "Text color for full (100%) structural stability on the Hover panel.");

        HudWarningMidColor = section.Client<Color>("HudWarningMidColor", new Color32(255, 238, 88, 255),
            "Text color for medium (50%) piece health and stability on the Hover panel.");

        HudCriticalLowColor = section.Client<Color>("HudCriticalLowColor", new Color32(239, 83, 80, 255),
            "Text color for low (25% and below) piece health and stability on the Hover panel.");

        // Collected last, after every binding above, so the list is taken once all twenty-one
        // colors are in the section. A new color entry should be bound above this line.
        All = section.All<Color>();
    }

    // Header and row colors.
    public ConfigEntry<Color> HudHeaderColor { get; }
    public ConfigEntry<Color> HudLabelColor { get; }
    public ConfigEntry<Color> HudPrimaryValueColor { get; }
    public ConfigEntry<Color> HudSecondaryValueColor { get; }
    public ConfigEntry<Color> HudBracketColor { get; }

    // Status indicators.
    public ConfigEntry<Color> HudStatusOnColor { get; }
    /// <summary>
    /// Status, mode, and frame indicators each have their own entry, so the Build Camera and Freeze
    /// Ghost ON states can differ from the standard ON color.
    /// </summary>
    public ConfigEntry<Color> HudStatusOffColor { get; }
    public ConfigEntry<Color> HudBuildCameraOnColor { get; }
    public ConfigEntry<Color> HudGhostFreezeOnColor { get; }
    public ConfigEntry<Color> HudActiveFrameColor { get; }

    // Precision step indicators.
    public ConfigEntry<Color> HudUltraFineStepColor { get; }
    public ConfigEntry<Color> HudExtraFineStepColor { get; }
    public ConfigEntry<Color> HudFineStepColor { get; }
    public ConfigEntry<Color> HudStandardStepColor { get; }
    public ConfigEntry<Color> HudCoarseStepColor { get; }
    public ConfigEntry<Color> HudCustomStepColor { get; }

    // Health and stability indicators.
    public ConfigEntry<Color> HudMaxHealthColor { get; }
    /// <summary>
    /// HudMaxHealthColor and HudHealthHighColor are separate entries: one colors the max health
    /// figure, the other the full-health reading.
    /// </summary>
    public ConfigEntry<Color> HudHealthHighColor { get; }
    public ConfigEntry<Color> HudStabilityHighColor { get; }
    public ConfigEntry<Color> HudWarningMidColor { get; }
    public ConfigEntry<Color> HudCriticalLowColor { get; }

    /// <summary>
    /// Every color entry bound in this section, each bound once.
    /// </summary>
    public IReadOnlyList<ConfigEntry<Color>> All { get; }
}
