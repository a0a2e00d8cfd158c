// Stand-in for UnityEngine's Gradient (with GradientColorKey, GradientAlphaKey, GradientMode): colour keys and
// alpha keys over time 0..1, evaluated separately; Blend is linear between neighbouring keys, Fixed takes the
// first key at or after the time; before the first key or after the last the end key holds.
namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        /// <summary>A new gradient is white and opaque from 0 to 1.</summary>
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0F), new GradientColorKey(Color.white, 1F) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1F, 0F), new GradientAlphaKey(1F, 1F) };
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColor(colorKeys);
            m_AlphaKeys = SortAlpha(alphaKeys);
        }

        // Keys are kept in time order (a stable sort: equal times keep their given order).
        private static GradientColorKey[] SortColor(GradientColorKey[] keys)
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(keys ?? new GradientColorKey[0], k => k.time));
        }

        private static GradientAlphaKey[] SortAlpha(GradientAlphaKey[] keys)
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(keys ?? new GradientAlphaKey[0], k => k.time));
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Next(n, k => m_ColorKeys[k].time, time);
                if (i == 0 || i == n || mode == GradientMode.Fixed)
                {
                    c = m_ColorKeys[System.Math.Min(i, n - 1)].color;
                }
                else
                {
                    GradientColorKey lo = m_ColorKeys[i - 1], hi = m_ColorKeys[i];
                    c = Color.LerpUnclamped(lo.color, hi.color, Fraction(lo.time, hi.time, time));
                }
            }
            float alpha = 1F;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = Next(n, k => m_AlphaKeys[k].time, time);
                if (i == 0 || i == n || mode == GradientMode.Fixed)
                {
                    alpha = m_AlphaKeys[System.Math.Min(i, n - 1)].alpha;
                }
                else
                {
                    GradientAlphaKey lo = m_AlphaKeys[i - 1], hi = m_AlphaKeys[i];
                    alpha = Mathf.LerpUnclamped(lo.alpha, hi.alpha, Fraction(lo.time, hi.time, time));
                }
            }
            c.a = alpha;
            return c;
        }

        // Index of the first key whose time is at or after time (count when none is).
        private static int Next(int count, System.Func<int, float> timeOf, float time)
        {
            int i = 0;
            while (i < count && timeOf(i) < time)
            {
                i++;
            }
            return i;
        }

        private static float Fraction(float from, float to, float time)
        {
            return to > from ? (time - from) / (to - from) : 1F;
        }
    }
}
