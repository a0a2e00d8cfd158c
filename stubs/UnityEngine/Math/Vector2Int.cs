// Stand-in for UnityEngine's Vector2Int: Unity's integer 2D vector (exact equality, "(x, y)" printing).
namespace UnityEngine
{
    public struct Vector2Int : System.IEquatable<Vector2Int>
    {
        private int m_X;
        private int m_Y;

        public Vector2Int(int x, int y)
        {
            m_X = x;
            m_Y = y;
        }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }

        public static Vector2Int zero => new Vector2Int(0, 0);

        public static bool operator ==(Vector2Int lhs, Vector2Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y;
        public static bool operator !=(Vector2Int lhs, Vector2Int rhs) => !(lhs == rhs);

        public bool Equals(Vector2Int other) => this == other;
        public override bool Equals(object other) => other is Vector2Int v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so hashes vary between runs; Unity's depend only
        /// on x and y.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y);

        public override string ToString()
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            return "(" + x.ToString(inv) + ", " + y.ToString(inv) + ")";
        }
    }
}
