// Stand-in for the game's networked object data: ZDOID (an object id), ZDO (typed values keyed by
// name hash, plus prefab hash, pose, owner and revision), ZDOMan (creates and destroys ZDOs)
// and ZDOVars (the value keys the code uses).
using System;
using System.Collections.Generic;
using UnityEngine;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }
    public uint ID { get; }

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOVars
{
    public static int s_health = "health".GetStableHashCode();
    public static int s_inUse = "inUse".GetStableHashCode();
    public static int s_creator = "creator".GetStableHashCode();
    public static int s_support = "support".GetStableHashCode();
    public static int s_stack = "stack".GetStableHashCode();
}

public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();

    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;

    public ZDO(ZDOID uid, Vector3 position)
    {
        m_uid = uid;
        m_position = position;
    }

    public ZDOID m_uid;

    /// <summary>Raised by every data change; 0 for a fresh ZDO.</summary>
    public uint DataRevision { get; private set; }

    /// <summary>False once ZDOMan has destroyed it.</summary>
    public bool IsValid { get; internal set; } = true;

    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefabHash) => m_prefab = prefabHash;

    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;

    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => ZDOMan.instance != null && m_owner == ZDOMan.instance.GetSessionID();

    public void IncreaseDataRevision() => DataRevision++;

    /// <summary>
    /// Only float, int and long values exist in this stub, whereas the game's ZDO also stores
    /// strings, vectors, quaternions, byte arrays and ZDOIDs.
    /// </summary>
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;

    public void Set(int hash, float value) => SetValue(m_floats, hash, value);
    public void Set(int hash, int value) => SetValue(m_ints, hash, value);
    public void Set(int hash, long value) => SetValue(m_longs, hash, value);

    /// <summary>Writes prefab, pose and every typed value.</summary>
    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_prefab);
        pkg.Write(m_position);
        pkg.Write(m_rotation);
        WriteMap(pkg, m_floats, pkg.Write);
        WriteMap(pkg, m_ints, pkg.Write);
        WriteMap(pkg, m_longs, pkg.Write);
    }

    /// <summary>Reads what Serialize wrote, replacing prefab, pose and values (the revision is kept).</summary>
    public void Deserialize(ZPackage pkg)
    {
        m_prefab = pkg.ReadInt();
        m_position = pkg.ReadVector3();
        m_rotation = pkg.ReadQuaternion();
        ReadMap(pkg, m_floats, pkg.ReadSingle);
        ReadMap(pkg, m_ints, pkg.ReadInt);
        ReadMap(pkg, m_longs, pkg.ReadLong);
    }

    private void SetValue<T>(Dictionary<int, T> map, int hash, T value)
    {
        map[hash] = value;
        IncreaseDataRevision();
    }

    private static void WriteMap<T>(ZPackage pkg, Dictionary<int, T> map, Action<T> write)
    {
        pkg.Write(map.Count);
        foreach (var pair in map)
        {
            pkg.Write(pair.Key);
            write(pair.Value);
        }
    }

    private static void ReadMap<T>(ZPackage pkg, Dictionary<int, T> map, Func<T> read)
    {
        map.Clear();
        for (int count = pkg.ReadInt(); count > 0; count--)
        {
            int key = pkg.ReadInt();
            map[key] = read();
        }
    }

    public override string ToString() => "ZDO " + m_uid + " prefab " + m_prefab;
}

public class ZDOMan
{
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private readonly long m_sessionID;
    private uint m_nextUid = 1;

    public static ZDOMan instance;

    public ZDOMan(long sessionID = 1L)
    {
        m_sessionID = sessionID;
        instance = this;
    }

    public long GetSessionID() => m_sessionID;

    public int Count => m_objectsByID.Count;

    /// <summary>A new ZDO owned by this session, with the prefab hash set.</summary>
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var uid = new ZDOID(m_sessionID, m_nextUid++);
        var zdo = new ZDO(uid, position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(m_sessionID);
        m_objectsByID[uid] = zdo;
        return zdo;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null)
        {
            return;
        }

        m_objectsByID.Remove(zdo.m_uid);
        zdo.IsValid = false;
    }
}
