// Helper for the Unity maths stand-ins' ToString: formats a float with the invariant culture by default and
// writes a value that rounds to zero without a minus sign ("0.00", never "-0.00"), as Unity's printing shows it.
namespace UnityEngine
{
    internal static class FloatText
    {
        internal static string Format(float value, string format, System.IFormatProvider formatProvider)
        {
            string text = value.ToString(format, formatProvider ?? System.Globalization.CultureInfo.InvariantCulture);
            if (text.Length > 1 && text[0] == '-')
            {
                foreach (char ch in text)
                {
                    if (ch >= '1' && ch <= '9')
                    {
                        return text;
                    }
                }
                return text.Substring(1);
            }
            return text;
        }
    }
}
