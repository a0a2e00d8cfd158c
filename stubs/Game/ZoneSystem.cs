// Stand-in for the game's ZoneSystem: 64 m zones (Vector2s keys), which zones are loaded (those near
// the local player), ground height from the heightmaps, and the world's global keys.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2s : IEquatable<Vector2s>
{
    public int x;
    public int y;

    public Vector2s(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2s other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2s other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => "(" + x + ", " + y + ")";
}

public enum GlobalKeys
{
    NoBuildCost,
    DungeonBuild,
    NoMap,
    PassiveMobs
}

public class ZoneSystem : MonoBehaviour
{
    public const float ZoneSize = 64f;

    public static ZoneSystem instance;

    /// <summary>Half-width, in zones, of the loaded area around the local player.</summary>
    public int m_activeArea = 2;

    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>Zone (x, z) whose centre is (x * 64, z * 64).</summary>
    public static Vector2s GetZone(Vector3 point)
    {
        int x = Mathf.FloorToInt((point.x + ZoneSize * 0.5f) / ZoneSize);
        int z = Mathf.FloorToInt((point.z + ZoneSize * 0.5f) / ZoneSize);
        return new Vector2s(x, z);
    }

    /// <summary>True when the point's zone lies within m_activeArea zones of the local player's zone.</summary>
    public bool IsZoneLoaded(Vector3 point)
    {
        if (!Player.m_localPlayer)
        {
            return false;
        }

        Vector2s a = GetZone(point);
        Vector2s b = GetZone(Player.m_localPlayer.transform.position);
        return Math.Abs(a.x - b.x) <= m_activeArea && Math.Abs(a.y - b.y) <= m_activeArea;
    }

    /// <summary>The terrain height under the point, from the heightmap covering it.</summary>
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        Heightmap heightmap = Heightmap.FindHeightmap(p);
        if (heightmap)
        {
            return heightmap.GetWorldHeight(p, out height);
        }

        height = p.y;
        return false;
    }

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}
