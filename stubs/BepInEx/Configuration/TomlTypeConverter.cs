// Stand-in for BepInEx's TomlTypeConverter: text form of each setting type in the .cfg file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>A pair of functions turning one type into text and back.</summary>
    public class TypeConverter
    {
        public Func<object, Type, string> ConvertToString { get; set; }
        public Func<string, Type, object> ConvertToObject { get; set; }
    }

    /// <summary>
    /// Invariant-culture text for strings, bools, numbers, enums (names; [Flags] as "A, B"),
    /// Color (hex RRGGBBAA), Vector2/Vector3 ({"x":1,"y":2}) and KeyboardShortcut. Converting
    /// unparsable text throws FormatException.
    /// </summary>
    public static class TomlTypeConverter
    {
        /// <summary>
        /// The set of converters is fixed in this stub, whereas BepInEx's TomlTypeConverter also
        /// lets other code add converters through AddConverter.
        /// </summary>
        private static readonly Dictionary<Type, TypeConverter> Converters = new Dictionary<Type, TypeConverter>
        {
            [typeof(string)] = new TypeConverter
            {
                ConvertToString = (value, type) => Escape((string)value),
                ConvertToObject = (text, type) => Unescape(text)
            },
            [typeof(bool)] = new TypeConverter
            {
                ConvertToString = (value, type) => (bool)value ? "true" : "false",
                ConvertToObject = (text, type) => bool.Parse(text.Trim())
            },
            [typeof(sbyte)] = Numeric(),
            [typeof(byte)] = Numeric(),
            [typeof(short)] = Numeric(),
            [typeof(ushort)] = Numeric(),
            [typeof(int)] = Numeric(),
            [typeof(uint)] = Numeric(),
            [typeof(long)] = Numeric(),
            [typeof(ulong)] = Numeric(),
            [typeof(float)] = Numeric(),
            [typeof(double)] = Numeric(),
            [typeof(decimal)] = Numeric(),
            [typeof(Color)] = new TypeConverter
            {
                ConvertToString = (value, type) => ColorToHex((Color)value),
                ConvertToObject = (text, type) => HexToColor(text)
            },
            [typeof(Vector2)] = new TypeConverter
            {
                ConvertToString = (value, type) =>
                {
                    var v = (Vector2)value;
                    return "{\"x\":" + Float(v.x) + ",\"y\":" + Float(v.y) + "}";
                },
                ConvertToObject = (text, type) => new Vector2(Component(text, "x"), Component(text, "y"))
            },
            [typeof(Vector3)] = new TypeConverter
            {
                ConvertToString = (value, type) =>
                {
                    var v = (Vector3)value;
                    return "{\"x\":" + Float(v.x) + ",\"y\":" + Float(v.y) + ",\"z\":" + Float(v.z) + "}";
                },
                ConvertToObject = (text, type) =>
                    new Vector3(Component(text, "x"), Component(text, "y"), Component(text, "z"))
            },
            [typeof(KeyboardShortcut)] = new TypeConverter
            {
                ConvertToString = (value, type) => ((KeyboardShortcut)value).Serialize(),
                ConvertToObject = (text, type) => ParseShortcut(text)
            }
        };

        private static readonly TypeConverter EnumConverter = new TypeConverter
        {
            ConvertToString = (value, type) => value.ToString(),
            ConvertToObject = (text, type) => Enum.Parse(type, text.Trim(), true)
        };

        public static bool CanConvert(Type type) => GetConverter(type) != null;

        public static TypeConverter GetConverter(Type valueType)
        {
            if (valueType == null)
            {
                throw new ArgumentNullException(nameof(valueType));
            }

            if (valueType.IsEnum)
            {
                return EnumConverter;
            }

            return Converters.TryGetValue(valueType, out TypeConverter converter) ? converter : null;
        }

        public static string ConvertToString(object value, Type valueType)
        {
            TypeConverter converter = GetConverter(valueType)
                ?? throw new InvalidOperationException("Cannot convert from type " + valueType);
            return converter.ConvertToString(value, valueType);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            TypeConverter converter = GetConverter(valueType)
                ?? throw new InvalidOperationException("Cannot convert to type " + valueType.Name);
            return converter.ConvertToObject(value, valueType);
        }

        private static TypeConverter Numeric()
        {
            return new TypeConverter
            {
                ConvertToString = (value, type) => ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture),
                ConvertToObject = ParseNumber
            };
        }

        private static object ParseNumber(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (type == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (type == typeof(decimal))
            {
                return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            // Integers: whole numbers only; Convert.ChangeType then checks the type's range.
            object whole = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long signed)
                ? signed
                : ulong.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            return Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
        }

        private static string Float(float value) => value.ToString(CultureInfo.InvariantCulture);

        private static float Component(string text, string name)
        {
            Match match = Regex.Match(text, "\"" + name + "\"\\s*:\\s*([-+0-9.eE]+|NaN|-?Infinity)");
            if (!match.Success)
            {
                throw new FormatException("No \"" + name + "\" in \"" + text + "\"");
            }

            return float.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string ColorToHex(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        private static Color HexToColor(string text)
        {
            string hex = text.Trim();
            if (hex.StartsWith("#", StringComparison.Ordinal))
            {
                hex = hex.Substring(1);
            }

            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new FormatException("Not a hex colour RRGGBB or RRGGBBAA: \"" + text + "\"");
            }

            var bytes = new byte[] { 0, 0, 0, 255 };
            for (int i = 0; i < hex.Length / 2; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return new Color(bytes[0] / 255f, bytes[1] / 255f, bytes[2] / 255f, bytes[3] / 255f);
        }

        private static KeyboardShortcut ParseShortcut(string text)
        {
            KeyboardShortcut shortcut = KeyboardShortcut.Deserialize(text);
            string trimmed = text.Trim();
            // This stub throws on text that reads as no shortcut unless the text is blank or
            // "None". BepInEx's KeyboardShortcut.Deserialize instead logs the failure and returns
            // the empty shortcut.
            if (shortcut.Equals(KeyboardShortcut.Empty) && trimmed.Length > 0
                && !string.Equals(trimmed, "None", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Not a keyboard shortcut: \"" + text + "\"");
            }

            return shortcut;
        }

        private static string Escape(string value)
        {
            if (value == null)
            {
                return "";
            }

            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default: builder.Append(c); break;
                }
            }

            return builder.ToString();
        }

        private static string Unescape(string text)
        {
            var builder = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    builder.Append(c);
                    continue;
                }

                char next = text[++i];
                switch (next)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case '\\': builder.Append('\\'); break;
                    default: builder.Append('\\').Append(next); break;
                }
            }

            return builder.ToString();
        }
    }
}
