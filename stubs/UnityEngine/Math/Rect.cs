// Stand-in for UnityEngine's Rect: Unity's 2D rectangle (x, y is the minimum corner). Contains includes the
// minimum edges and excludes the maximum ones. Prints "(x:0.00, y:0.00, width:0.00, height:0.00)".
namespace UnityEngine
{
    public struct Rect : System.IEquatable<Rect>, System.IFormattable
    {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }

        public Vector2 size
        {
            get => new Vector2(m_Width, m_Height);
            set
            {
                m_Width = value.x;
                m_Height = value.y;
            }
        }

        public Vector2 center
        {
            get => new Vector2(m_XMin + m_Width / 2F, m_YMin + m_Height / 2F);
            set
            {
                m_XMin = value.x - m_Width / 2F;
                m_YMin = value.y - m_Height / 2F;
            }
        }

        // Setting a minimum keeps the opposite edge where it was.
        public float xMin
        {
            get => m_XMin;
            set
            {
                float oldMax = xMax;
                m_XMin = value;
                m_Width = oldMax - m_XMin;
            }
        }

        public float yMin
        {
            get => m_YMin;
            set
            {
                float oldMax = yMax;
                m_YMin = value;
                m_Height = oldMax - m_YMin;
            }
        }

        public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
        public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }

        /// <summary>
        /// Unity's Rect also has exact == and != over x, y, width and height. This stub defines
        /// neither, so Equals is the only comparison.
        /// </summary>
        public bool Equals(Rect other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        }

        public override bool Equals(object other) => other is Rect r && Equals(r);
        /// <summary>
        /// System.HashCode.Combine is seeded per process, so this hash varies between runs. Unity's
        /// XOR of shifted field hashes does not vary.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);

        public override string ToString() => ToString(null, null);

        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            string F(float v) => FloatText.Format(v, format, formatProvider);
            return "(x:" + F(x) + ", y:" + F(y) + ", width:" + F(width) + ", height:" + F(height) + ")";
        }
    }
}
