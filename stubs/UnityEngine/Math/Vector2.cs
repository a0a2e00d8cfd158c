// Stand-in for UnityEngine's Vector2: Unity's 2D vector with approximate == (squared distance below 1e-10),
// exact Equals and "(x.xx, y.yy)" printing.
namespace UnityEngine
{
    public struct Vector2 : System.IEquatable<Vector2>, System.IFormattable
    {
        public const float kEpsilon = 0.00001F;

        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0F, 0F);
        public static Vector2 one => new Vector2(1F, 1F);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)System.Math.Sqrt(x * x + y * y);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static bool operator ==(Vector2 lhs, Vector2 rhs)
        {
            float dx = lhs.x - rhs.x;
            float dy = lhs.y - rhs.y;
            return dx * dx + dy * dy < kEpsilon * kEpsilon;
        }

        public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);

        public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        /// <summary>
        /// System.HashCode.Combine is seeded per process, so this hash varies between runs. Unity's
        /// x hash XOR (y hash &lt;&lt; 2) stays the same every run.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y);

        public override string ToString() => ToString(null, null);

        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            string F(float v) => FloatText.Format(v, format, formatProvider);
            return "(" + F(x) + ", " + F(y) + ")";
        }
    }
}
