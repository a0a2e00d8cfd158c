// Stand-in for UnityEngine's ColorUtility: colours to and from HTML hex text. Writing goes through Color32
// (clamped and rounded, so 201/255 gives "C9"); reading takes "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA",
// the same hex without '#' (6 or 8 digits), and the literal colour names Unity documents.
namespace UnityEngine
{
    public static class ColorUtility
    {
        private static readonly System.Collections.Generic.Dictionary<string, uint> Named =
            new System.Collections.Generic.Dictionary<string, uint>(System.StringComparer.OrdinalIgnoreCase)
            {
                ["red"] = 0xFF0000FF, ["cyan"] = 0x00FFFFFF, ["blue"] = 0x0000FFFF, ["darkblue"] = 0x0000A0FF,
                ["lightblue"] = 0xADD8E6FF, ["purple"] = 0x800080FF, ["yellow"] = 0xFFFF00FF, ["lime"] = 0x00FF00FF,
                ["fuchsia"] = 0xFF00FFFF, ["white"] = 0xFFFFFFFF, ["silver"] = 0xC0C0C0FF, ["grey"] = 0x808080FF,
                ["black"] = 0x000000FF, ["orange"] = 0xFFA500FF, ["brown"] = 0xA52A2AFF, ["maroon"] = 0x800000FF,
                ["green"] = 0x008000FF, ["olive"] = 0x808000FF, ["navy"] = 0x000080FF, ["teal"] = 0x008080FF,
                ["aqua"] = 0x00FFFFFF, ["magenta"] = 0xFF00FFFF,
            };

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0F, 0F, 0F, 1F);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            string text = htmlString.Trim();
            string hex;
            if (text[0] == '#')
            {
                hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    // Short form: each digit doubled.
                    var sb = new System.Text.StringBuilder();
                    foreach (char ch in hex)
                    {
                        sb.Append(ch).Append(ch);
                    }
                    hex = sb.ToString();
                }
            }
            else if (Named.TryGetValue(text, out uint named))
            {
                color = FromRgba(named);
                return true;
            }
            else
            {
                hex = text;
            }
            if (hex.Length != 6 && hex.Length != 8)
            {
                return false;
            }
            if (!uint.TryParse(hex, System.Globalization.NumberStyles.AllowHexSpecifier,
                    System.Globalization.CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            color = FromRgba(hex.Length == 6 ? (value << 8) | 0xFF : value);
            return true;
        }

        private static Color FromRgba(uint rgba)
        {
            return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        }
    }
}
