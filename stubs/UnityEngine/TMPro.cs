// Stand-in for TextMesh Pro (TMPro): TMP_Text/TextMeshProUGUI keep every setting verbatim; preferred sizes come
// from a fixed advance per character (0.5 x font size) and line height (1.2 x font size), rich-text tags removed.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Of all the settings TMP_Text stores, only fontSize and richText change anything here, and
    /// only in GetPreferredValues; no mesh is built and no glyph metrics are read from the font
    /// asset, unlike TextMesh Pro.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        TopFlush = 272,
        TopGeoAligned = 288,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        Flush = 528,
        CenterGeoAligned = 544,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        BottomFlush = 1040,
        BottomGeoAligned = 1056,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        BaselineJustified = 2056,
        BaselineFlush = 2064,
        BaselineGeoAligned = 2080,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        MidlineJustified = 4104,
        MidlineFlush = 4112,
        MidlineGeoAligned = 4128,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196,
        CaplineJustified = 8200,
        CaplineFlush = 8208,
        CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3
    }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_tag = new Regex("<[^<>]*>", RegexOptions.Compiled);

        private string m_text = "";
        private Material m_sharedMaterial;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_FontAsset font { get; set; }

        /// <summary>The material set, or else the font asset's.</summary>
        public Material fontSharedMaterial
        {
            get => m_sharedMaterial ?? font?.material;
            set => m_sharedMaterial = value;
        }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public Vector4 margin { get; set; }

        public bool richText { get; set; } = true;

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        /// <summary>
        /// Width = characters of the longest line x fontSize x 0.5; height = lines x fontSize x 1.2; rich-text
        /// tags are removed first when richText is on. An empty text measures (0, 0).
        /// </summary>
        public Vector2 GetPreferredValues(string text)
        {
            string visible = text ?? "";
            if (richText)
            {
                // Any text between angle brackets is dropped, so an unknown tag such as <foo>
                // measures as nothing, whereas TextMesh Pro shows tags it does not recognise as
                // plain characters.
                visible = s_tag.Replace(visible, "");
            }

            visible = visible.Replace("\r", "");
            if (visible.Length == 0)
            {
                return Vector2.zero;
            }

            string[] lines = visible.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }

            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
