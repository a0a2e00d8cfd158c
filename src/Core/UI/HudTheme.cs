/*
 * Turns the mod's color settings into ready-made rich-text fragments, hex strings and gradients
 * for the placement HUD, and formats rotation and position values as bracketed readouts.
 * Initialize subscribes to the color config entries and builds everything once. After that, each
 * change to a subscribed entry reruns RebuildThemeStrings, which replaces every cached value,
 * bumps ThemeVersion and raises ThemeChanged. The public properties are static shared state read
 * by HUD code. Before the first rebuild they hold empty strings, null gradients and default
 * colors, and Keycap and Measure add no brackets. The Quantize helpers give integer keys at the
 * same precision the Format helpers print.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.UI
{
    // Cached RGB hex strings and gradients for the active-placement HUD,
    // rebuilt only when a color setting changes.
    public static class HudTheme
    {
        // Raised whenever the theme rebuilds.
        public static event System.Action ThemeChanged;

        // Count of theme rebuilds, so consumers can poll for a change.
        public static int ThemeVersion { get; private set; } = 0;

        /// <summary>
        /// Plain Color values for callers that tint text or graphics directly rather than through
        /// hex tags; they are read from config at the start of each rebuild.
        /// </summary>
        public static Color HeaderColor { get; private set; }
        public static Color LabelColor { get; private set; }
        public static Color PrimaryValueColor { get; private set; }
        public static Color SecondaryValueColor { get; private set; }

        /// <summary>
        /// Each hex property is "#RRGGBB" with no alpha, ready for &lt;color=...&gt; tags;
        /// SecondaryValueHex is derived from SecondaryValueColor, so the two match after every
        /// rebuild.
        /// </summary>
        public static string SecondaryValueHex { get; private set; } = string.Empty;
        public static string MaxHealthHex { get; private set; } = string.Empty;
        public static string AxisPitchHex { get; private set; } = string.Empty;
        public static string AxisYawHex { get; private set; } = string.Empty;
        public static string AxisRollHex { get; private set; } = string.Empty;
        public static string ArrowRightHex { get; private set; } = string.Empty;
        public static string ArrowUpHex { get; private set; } = string.Empty;
        public static string ArrowForwardHex { get; private set; } = string.Empty;
        public static string StepUltraFineHex { get; private set; } = string.Empty;
        public static string StepExtraFineHex { get; private set; } = string.Empty;
        public static string StepFineHex { get; private set; } = string.Empty;
        public static string StepCoarseHex { get; private set; } = string.Empty;
        public static string StepCustomHex { get; private set; } = string.Empty;
        public static string StepStandardHex { get; private set; } = string.Empty;
        /// <summary>
        /// Both percent gradients share the same critical and warning keys and differ only in their
        /// high-end color.
        /// </summary>
        public static Gradient HealthPercentGradient { get; private set; } = null;
        public static Gradient StabilityPercentGradient { get; private set; } = null;
        /// <summary>
        /// Separators carry a space on each side and use the bracket color.
        /// </summary>
        public static string PipeSeparator { get; private set; } = string.Empty;
        public static string BrokenBarSeparator { get; private set; } = string.Empty;
        public static string SlashSeparator { get; private set; } = string.Empty;
        public static string VerticalEllipsisSeparator { get; private set; } = string.Empty;
        /// <summary>
        /// Complete status badges; which side of a pair is bold differs per pair, for example Local
        /// for the rotation frame but World for the nudge frame, and Flat rather than Terrain for
        /// the grid surface.
        /// </summary>
        public static string StatusOn { get; private set; } = string.Empty;
        public static string StatusOff { get; private set; } = string.Empty;
        public static string StatusBuildCameraOn { get; private set; } = string.Empty;
        public static string StatusGhostFreezeOn { get; private set; } = string.Empty;
        public static string StatusRotationLocal { get; private set; } = string.Empty;
        public static string StatusRotationWorld { get; private set; } = string.Empty;
        public static string StatusNudgeLocal { get; private set; } = string.Empty;
        public static string StatusNudgeWorld { get; private set; } = string.Empty;
        public static string StatusGridWorld { get; private set; } = string.Empty;
        public static string StatusGridLocal { get; private set; } = string.Empty;
        public static string StatusGridTerrain { get; private set; } = string.Empty;
        public static string StatusGridFlat { get; private set; } = string.Empty;

        // Integer render signatures for the values the HUD displays. They
        // quantize to a fixed precision (milli-degrees / centi-meters /
        // ten-thousandths) so comparisons ignore sub-display drift.
        public static Vector3Int QuantizeEuler(Vector3 euler)
            => Vector3Int.RoundToInt(euler * 1000f);
        /// <summary>
        /// Example: (1.234, -2.5, 10) m becomes (123, -250, 1000), so drift smaller than the two
        /// printed decimals leaves the key unchanged.
        /// </summary>
        public static Vector3Int QuantizeCoordinates(Vector3 position)
            => Vector3Int.RoundToInt(position * 100f);
        /// <summary>
        /// Works on raw components, so q and -q, which describe the same rotation, give different
        /// keys; example: x = 0.70711 becomes 7071.
        /// </summary>
        public static QuantizedQuaternion QuantizeQuaternion(Quaternion rotation)
            => new QuantizedQuaternion(
                Mathf.RoundToInt(rotation.x * 10000f),
                Mathf.RoundToInt(rotation.y * 10000f),
                Mathf.RoundToInt(rotation.z * 10000f),
                Mathf.RoundToInt(rotation.w * 10000f));

        /// <summary>
        /// Value key for a quantized quaternion; Equals compares all four integer components
        /// exactly, so two rotations match only when every component rounds to the same
        /// ten-thousandth.
        /// </summary>
        public readonly struct QuantizedQuaternion : System.IEquatable<QuantizedQuaternion>
        {
            public readonly int X;
            public readonly int Y;
            public readonly int Z;
            public readonly int W;

            public QuantizedQuaternion(int componentX, int componentY, int componentZ, int componentW)
            {
                X = componentX;
                Y = componentY;
                Z = componentZ;
                W = componentW;
            }

            public bool Equals(QuantizedQuaternion other)
            {
                return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
            }
        }

        /// <summary>
        /// Each component shows one to three decimals and a degree sign, wrapped in Measure
        /// brackets. The third format section covers zero and, under .NET rules, any negative value
        /// that rounds to zero, so -0.0002 prints as 0.0 rather than -0.0. Example: (90, -12.3456,
        /// 5.25) gives "90.0°, -12.346°, 5.25°". Decimal symbols follow the current culture.
        /// </summary>
        public static string FormatEuler(Vector3 euler)
        {
            return Measure(string.Format(
                "{0:0.0##;-0.0##;0.0}{1}, {2:0.0##;-0.0##;0.0}{3}, {4:0.0##;-0.0##;0.0}{5}",
                euler.x, "°",
                euler.y, "°",
                euler.z, "°"));
        }

        /// <summary>
        /// Two fixed decimals per axis, matching QuantizeCoordinates; example: (1.234, -0.004, 10)
        /// gives "1.23, 0.00, 10.00" inside Measure brackets.
        /// </summary>
        public static string FormatCoordinates(Vector3 position)
        {
            return Measure(string.Format(
                "{0:0.00;-0.00;0.00}, {1:0.00;-0.00;0.00}, {2:0.00;-0.00;0.00}",
                position.x,
                position.y,
                position.z));
        }

        // Raw quaternion readout with four decimals per component.
        public static string FormatQuaternion(Quaternion rotation)
        {
            // The zero section again stops tiny negatives from printing as "-0.0000"; the identity
            // rotation prints "0.0000, 0.0000, 0.0000, 1.0000".
            return Measure(string.Format(
                "{0:0.0000;-0.0000;0.0000}, {1:0.0000;-0.0000;0.0000}, {2:0.0000;-0.0000;0.0000}, {3:0.0000;-0.0000;0.0000}",
                rotation.x, rotation.y, rotation.z, rotation.w));
        }

        /// <summary>
        /// Bracket fragments are assigned only by RebuildThemeStrings and stay empty until then.
        /// </summary>
        private static string _keycapOpen = string.Empty;
        private static string _keycapClose = string.Empty;
        private static string _measureOpen = string.Empty;
        private static string _measureClose = string.Empty;

        /// <summary>
        /// After a rebuild, Keycap("R") yields bold text: a bracket-colored "〔" and thin space,
        /// then R in the surrounding color, then a thin space and "〕".
        /// </summary>
        public static string Keycap(string keyContent)
            => "<b>" + _keycapOpen + keyContent + _keycapClose + "</b>";

        public static string Measure(string measureContent)
            => _measureOpen + measureContent + _measureClose;

        /// <summary>
        /// Cleanup runs first so that repeated Initialize calls do not leave the handler subscribed
        /// twice, which would rebuild twice per change. The final rebuild fills the cache
        /// immediately instead of waiting for a setting to change.
        /// </summary>
        public static void Initialize()
        {
            Cleanup();
            QuaraVel.Configuration.ModConfig.Build.WorldGridColor.SettingChanged += OnColorSettingChanged;
            QuaraVel.Configuration.ModConfig.Build.LocalGridColor.SettingChanged += OnColorSettingChanged;
            IReadOnlyList<ConfigEntry<Color>> gizmoColors = ModConfig.Build.GizmoColors;
            for (int i = 0; i < gizmoColors.Count; i++)
                gizmoColors[i].SettingChanged += OnColorSettingChanged;
            IReadOnlyList<ConfigEntry<Color>> hudColors = ModConfig.HudColors.All;
            for (int i = 0; i < hudColors.Count; i++)
                hudColors[i].SettingChanged += OnColorSettingChanged;
            RebuildThemeStrings();
        }

        // Unsubscribes from all color settings.
        public static void Cleanup()
        {
            // Removing a handler that was never added does nothing for a C# event, so Cleanup can
            // run before any Initialize.
            QuaraVel.Configuration.ModConfig.Build.WorldGridColor.SettingChanged -= OnColorSettingChanged;
            QuaraVel.Configuration.ModConfig.Build.LocalGridColor.SettingChanged -= OnColorSettingChanged;
            IReadOnlyList<ConfigEntry<Color>> gizmoColors = ModConfig.Build.GizmoColors;
            for (int i = 0; i < gizmoColors.Count; i++)
                gizmoColors[i].SettingChanged -= OnColorSettingChanged;
            IReadOnlyList<ConfigEntry<Color>> hudColors = ModConfig.HudColors.All;
            for (int i = 0; i < hudColors.Count; i++)
                hudColors[i].SettingChanged -= OnColorSettingChanged;
        }

        /// <summary>
        /// Reads every color entry fresh and replaces all cached values in one pass; it is public,
        /// so callers can force a rebuild. Order matters in two places. SecondaryValueHex must be
        /// set before the status strings that embed it. ThemeVersion is bumped and ThemeChanged
        /// raised only after every value is assigned, so listeners see a complete theme.
        /// </summary>
        public static void RebuildThemeStrings()
        {
            HeaderColor = ModConfig.HudColors.HudHeaderColor.Value;
            LabelColor = ModConfig.HudColors.HudLabelColor.Value;
            PrimaryValueColor = ModConfig.HudColors.HudPrimaryValueColor.Value;
            SecondaryValueColor = ModConfig.HudColors.HudSecondaryValueColor.Value;

            string worldHex = ToHex(ModConfig.Build.WorldGridColor.Value);
            string localHex = ToHex(ModConfig.Build.LocalGridColor.Value);
            string bracketHex = ToHex(ModConfig.HudColors.HudBracketColor.Value);
            string statusOnHex = ToHex(ModConfig.HudColors.HudStatusOnColor.Value);
            string statusOffHex = ToHex(ModConfig.HudColors.HudStatusOffColor.Value);
            string buildCameraOnHex = ToHex(ModConfig.HudColors.HudBuildCameraOnColor.Value);
            string ghostFreezeOnHex = ToHex(ModConfig.HudColors.HudGhostFreezeOnColor.Value);
            string activeHex = ToHex(ModConfig.HudColors.HudActiveFrameColor.Value);
            // Derived from the property assigned just above rather than from config, so it depends
            // on SecondaryValueColor being set first.
            SecondaryValueHex = ToHex(SecondaryValueColor);
            MaxHealthHex = ToHex(ModConfig.HudColors.HudMaxHealthColor.Value);
            AxisPitchHex = ToHex(ModConfig.Build.GizmoPitchRingColor.Value);
            AxisYawHex = ToHex(ModConfig.Build.GizmoYawRingColor.Value);
            AxisRollHex = ToHex(ModConfig.Build.GizmoRollRingColor.Value);
            ArrowRightHex = ToHex(ModConfig.Build.GizmoRightArrowColor.Value);
            ArrowUpHex = ToHex(ModConfig.Build.GizmoUpArrowColor.Value);
            ArrowForwardHex = ToHex(ModConfig.Build.GizmoForwardArrowColor.Value);
            StepUltraFineHex = ToHex(ModConfig.HudColors.HudUltraFineStepColor.Value);
            StepExtraFineHex = ToHex(ModConfig.HudColors.HudExtraFineStepColor.Value);
            StepFineHex = ToHex(ModConfig.HudColors.HudFineStepColor.Value);
            StepStandardHex = ToHex(ModConfig.HudColors.HudStandardStepColor.Value);
            StepCoarseHex = ToHex(ModConfig.HudColors.HudCoarseStepColor.Value);
            StepCustomHex = ToHex(ModConfig.HudColors.HudCustomStepColor.Value);

            // Health and stability gradients reuse these two colors and differ only at the high
            // end.
            Color criticalLow = ModConfig.HudColors.HudCriticalLowColor.Value;
            Color warningMid = ModConfig.HudColors.HudWarningMidColor.Value;
            HealthPercentGradient = CreatePercentGradient(criticalLow, warningMid, ModConfig.HudColors.HudHealthHighColor.Value);
            StabilityPercentGradient = CreatePercentGradient(criticalLow, warningMid, ModConfig.HudColors.HudStabilityHighColor.Value);

            // Each bracket is a colored glyph plus a thin space (U+2009) on its inner side,
            // keeping the content slightly apart from the glyph.
            _keycapOpen = "<color=" + bracketHex + ">〔\u2009</color>";
            _keycapClose = "<color=" + bracketHex + ">\u2009〕</color>";
            _measureOpen = "<color=" + bracketHex + ">【\u2009</color>";
            _measureClose = "<color=" + bracketHex + ">\u2009】</color>";
            PipeSeparator = " <color=" + bracketHex + ">|</color> ";
            BrokenBarSeparator = " <color=" + bracketHex + ">¦</color> ";
            SlashSeparator = " <color=" + bracketHex + ">/</color> ";
            VerticalEllipsisSeparator = " <color=" + bracketHex + ">︙</color> ";
            StatusOn = "<color=" + statusOnHex + "><b>◈ ON</b></color>";
            StatusOff = "<color=" + statusOffHex + ">◇ OFF</color>";
            StatusBuildCameraOn = "<color=" + buildCameraOnHex + "><b>◈ ON</b></color>";
            StatusGhostFreezeOn = "<color=" + ghostFreezeOnHex + "><b>◈ ON</b></color>";
            StatusRotationLocal = "<color=" + activeHex + "><b>🏠 Local</b></color>";
            StatusRotationWorld = "<color=" + SecondaryValueHex + ">🪩 World</color>";
            StatusNudgeLocal = "<color=" + SecondaryValueHex + ">🏠 Local</color>";
            StatusNudgeWorld = "<color=" + activeHex + "><b>🪩 World</b></color>";
            StatusGridWorld = "<color=" + worldHex + ">🌐 World</color>";
            StatusGridLocal = "<color=" + localHex + "><b>▩ Local</b></color>";
            StatusGridTerrain = "<color=" + SecondaryValueHex + ">≈ Terrain</color>";
            StatusGridFlat = "<color=" + activeHex + "><b>＝ Flat</b></color>";

            // Example: after Initialize and two color edits ThemeVersion is 3; a consumer that
            // cached 2 can see the difference and refresh its text.
            ThemeVersion++;
            ThemeChanged?.Invoke();
        }

        /// <summary>
        /// Pitch and Roll map to their ring colors; Yaw and any other value fall through to the yaw
        /// color.
        /// </summary>
        public static string GetAxisColorHex(RotationAxis axis)
        {
            switch (axis)
            {
                case RotationAxis.Pitch:
                    return AxisPitchHex;
                case RotationAxis.Roll:
                    return AxisRollHex;
                default:
                    return AxisYawHex;
            }
        }

        /// <summary>
        /// UltraFine, ExtraFine, Fine and Coarse map to their own colors; Standard and every other
        /// preset return StepStandardHex.
        /// </summary>
        public static string GetStepColorHex(StepPreset preset)
        {
            switch (preset)
            {
                case StepPreset.UltraFine: return StepUltraFineHex;
                case StepPreset.ExtraFine: return StepExtraFineHex;
                case StepPreset.Fine: return StepFineHex;
                case StepPreset.Coarse: return StepCoarseHex;
                default: return StepStandardHex;
            }
        }

        /// <summary>
        /// Any subscribed entry change rebuilds the whole theme rather than a single string; the
        /// sender and arguments are ignored.
        /// </summary>
        private static void OnColorSettingChanged(object sender, System.EventArgs eventArgs)
        {
            RebuildThemeStrings();
        }

        // Fully opaque across the range; only the hue varies.
        private static Gradient CreatePercentGradient(Color lowColor, Color midColor, Color highColor)
        {
            // Unity clamps evaluation outside the keys, so values up to 0.25 show the low color,
            // 0.25 to 0.5 blend low to mid, and 0.5 to 1 blend mid to high; for example, 0.75 lies
            // halfway between mid and high.
            var gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(lowColor, 0.25f),
                    new GradientColorKey(midColor, 0.50f),
                    new GradientColorKey(highColor, 1.00f)
                },
                new[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 1f)
                });
            return gradient;
        }

        private static string ToHex(Color color)
        {
            // ToHtmlStringRGB drops alpha and gives uppercase hex, so Color.red becomes "#FF0000".
            return "#" + ColorUtility.ToHtmlStringRGB(color);
        }
    }
}
