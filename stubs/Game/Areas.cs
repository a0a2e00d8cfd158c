// Stand-in for the game's area rules: PrivateArea (a ward that keeps others from building near it),
// Container (a chest with privacy and an in-use flag), Location (a place with a no-build radius),
// EffectArea (typed areas such as teleport zones), EnvMan (environment; the interior-build override)
// and TerrainOp (a terrain tool's operation: levels the ground where it is placed).
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;

    /// <summary>Switched-on wards block others; a switched-off ward blocks nobody.</summary>
    public bool m_enabled = true;

    public long m_ownerID;
    public List<long> m_permitted = new List<long>();

    /// <summary>Counts flashes (the ward flashes when it refuses someone and flash was asked).</summary>
    public int m_flashCount;

    public void Awake()
    {
        s_allAreas.Add(this);
    }

    public void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    public bool IsPermitted(long playerID) => playerID == m_ownerID || m_permitted.Contains(playerID);

    public void Flash() => m_flashCount++;

    /// <summary>
    /// False when the point (grown by radius) lies inside an enabled ward, other than this object's
    /// own, that does not permit the local player.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        s_allAreas.RemoveAll(a => !a);
        long playerID = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        bool access = true;
        foreach (var area in s_allAreas)
        {
            if (!area.m_enabled || !area.enabled || !area.gameObject.activeInHierarchy || area.IsPermitted(playerID))
            {
                continue;
            }

            if (Vector3.Distance(area.transform.position, point) <= area.m_radius + radius)
            {
                if (flash)
                {
                    area.Flash();
                }

                access = false;
            }
        }

        return access;
    }
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_inUse;
    public Inventory m_inventory = new Inventory("Chest", null, 5, 2);

    public bool IsInUse() => m_inUse;

    /// <summary>Private containers open only for the piece's creator.</summary>
    public bool CheckAccess(long playerID)
    {
        if (m_privacy != PrivacySetting.Private)
        {
            return true;
        }

        Piece piece = GetComponentInParent<Piece>();
        return piece && piece.GetCreator() == playerID;
    }
}

public class Location : MonoBehaviour
{
    private static readonly List<Location> s_allLocations = new List<Location>();

    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    public void Awake()
    {
        s_allLocations.Add(this);
    }

    public void OnDestroy()
    {
        s_allLocations.Remove(this);
    }

    /// <summary>True inside the (x/z) radius of an active no-build location.</summary>
    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        s_allLocations.RemoveAll(l => !l);
        foreach (var location in s_allLocations)
        {
            if (!location.m_noBuild || !location.enabled || !location.gameObject.activeInHierarchy)
            {
                continue;
            }

            Vector3 d = location.transform.position - point;
            if (d.x * d.x + d.z * d.z <= location.m_exteriorRadius * location.m_exteriorRadius)
            {
                return true;
            }
        }

        return false;
    }
}

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    private static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;
    public float m_radius = 5f;

    public void Awake()
    {
        s_allAreas.Add(this);
    }

    public void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    /// <summary>The first active area of that type whose radius (plus radius) holds the point, or null.</summary>
    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        s_allAreas.RemoveAll(a => !a);
        foreach (var area in s_allAreas)
        {
            if ((area.m_type & type) == 0 || !area.enabled || !area.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (Vector3.Distance(area.transform.position, p) <= area.m_radius + radius)
            {
                return area;
            }
        }

        return null;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    /// <summary>When set, building indoors is allowed for every piece.</summary>
    public bool m_interiorBuildingOverride;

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

    public bool CheckInteriorBuildingOverride() => m_interiorBuildingOverride;
}

public class TerrainOp : MonoBehaviour
{
    /// <summary>Ground within this radius (x/z) is levelled to the op's height.</summary>
    public float m_levelRadius = 2f;
    public bool m_level = true;

    /// <summary>Height added (after levelling) within m_levelRadius.</summary>
    public float m_raiseDelta;

    /// <summary>Applies the operation to every heightmap it touches and rebuilds their colliders.</summary>
    public void Apply()
    {
        Vector3 centre = transform.position;
        foreach (var heightmap in Heightmap.GetAllHeightmaps())
        {
            bool changed = false;
            Vector3 origin = heightmap.transform.position;
            for (int z = 0; z <= heightmap.m_width; z++)
            {
                for (int x = 0; x <= heightmap.m_width; x++)
                {
                    Vector3 v = heightmap.GetVertexWorldPos(x, z);
                    float dx = v.x - centre.x;
                    float dz = v.z - centre.z;
                    if (dx * dx + dz * dz > m_levelRadius * m_levelRadius)
                    {
                        continue;
                    }

                    float height = m_level ? centre.y - origin.y : heightmap.GetHeight(x, z);
                    heightmap.SetHeight(x, z, height + m_raiseDelta);
                    changed = true;
                }
            }

            if (changed)
            {
                heightmap.RebuildCollisionMesh();
            }
        }
    }
}
