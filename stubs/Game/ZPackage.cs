// Stand-in for the game's ZPackage: a byte buffer that values are written to and read back from in
// the same order (used to copy a ZDO's data).
using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Only ints, longs, floats, vectors and quaternions are handled here; the game's ZPackage also
/// reads and writes strings, bools, byte arrays and more.
/// </summary>
public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public void SetPos(int pos)
    {
        m_stream.Position = pos;
    }

    public void Write(int value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);

    public void Write(Vector3 value)
    {
        m_writer.Write(value.x);
        m_writer.Write(value.y);
        m_writer.Write(value.z);
    }

    public void Write(Quaternion value)
    {
        m_writer.Write(value.x);
        m_writer.Write(value.y);
        m_writer.Write(value.z);
        m_writer.Write(value.w);
    }

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();

    public Vector3 ReadVector3()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public Quaternion ReadQuaternion()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        float w = m_reader.ReadSingle();
        return new Quaternion(x, y, z, w);
    }
}
