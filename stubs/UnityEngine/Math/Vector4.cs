// Stand-in for UnityEngine's Vector4: Unity's four-component vector (tangents, borders, matrix columns), with
// approximate == like the other vectors, a conversion to Vector3, and F2 printing.
namespace UnityEngine
{
    public struct Vector4 : System.IEquatable<Vector4>, System.IFormattable
    {
        public const float kEpsilon = 0.00001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0F, 0F, 0F, 0F);

        public float sqrMagnitude => Dot(this, this);

        public static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);

        public static bool operator ==(Vector4 lhs, Vector4 rhs) => (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
        public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);

        /// <summary>
        /// float.Equals makes NaN components equal here, unlike Unity's Equals, which compares with
        /// == and so is false wherever a component is NaN.
        /// </summary>
        public bool Equals(Vector4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Vector4 v && Equals(v);
        public override int GetHashCode() => System.HashCode.Combine(x, y, z, w);

        public override string ToString() => ToString(null, null);

        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            string F(float v) => FloatText.Format(v, format, formatProvider);
            return "(" + F(x) + ", " + F(y) + ", " + F(z) + ", " + F(w) + ")";
        }
    }
}
