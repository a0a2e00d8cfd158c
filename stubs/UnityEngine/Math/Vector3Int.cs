// Stand-in for UnityEngine's Vector3Int: Unity's integer 3D vector (exact equality, "(x, y, z)" printing).
namespace UnityEngine
{
    public struct Vector3Int : System.IEquatable<Vector3Int>
    {
        private int m_X;
        private int m_Y;
        private int m_Z;

        public Vector3Int(int x, int y, int z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }
        public int z { get => m_Z; set => m_Z = value; }

        public static Vector3Int zero => new Vector3Int(0, 0, 0);

        public static Vector3Int RoundToInt(Vector3 v)
        {
            return new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
        }

        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) => !(lhs == rhs);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object other) => other is Vector3Int v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so hashes vary between runs; Unity's depend only
        /// on x, y and z.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y, z);

        public override string ToString()
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            return "(" + x.ToString(inv) + ", " + y.ToString(inv) + ", " + z.ToString(inv) + ")";
        }
    }
}
