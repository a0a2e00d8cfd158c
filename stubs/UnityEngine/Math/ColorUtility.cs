// Stand-in for UnityEngine's ColorUtility: colours to HTML hex text. Writing goes through Color32
// (clamped and rounded, so 201/255 gives "C9").
namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
