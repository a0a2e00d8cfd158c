// Stand-in for the game's CraftingStation (a workbench: building near it is allowed within its build
// range) and StationExtension (an add-on that must stand near its station).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    /// <summary>Station name; pieces name the station they need through Piece.m_craftingStation.m_name.</summary>
    public string m_name = "";

    /// <summary>Radius within which building and removing is allowed.</summary>
    public float m_rangeBuild = 20f;

    public void Awake()
    {
        s_allStations.Add(this);
    }

    public void OnDestroy()
    {
        s_allStations.Remove(this);
    }

    public static List<CraftingStation> GetAllStations()
    {
        s_allStations.RemoveAll(s => !s);
        return s_allStations;
    }

    /// <summary>
    /// The nearest live, active station called <paramref name="name"/> whose build range reaches
    /// <paramref name="point"/>, or null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        CraftingStation best = null;
        float bestDistance = float.MaxValue;
        foreach (var station in GetAllStations())
        {
            if (station.m_name != name || !station.enabled || !station.gameObject.activeInHierarchy)
            {
                continue;
            }

            float distance = Vector3.Distance(station.transform.position, point);
            if (distance <= station.m_rangeBuild && distance < bestDistance)
            {
                best = station;
                bestDistance = distance;
            }
        }

        return best;
    }
}

public class StationExtension : MonoBehaviour
{
    private static readonly List<StationExtension> s_allExtensions = new List<StationExtension>();

    /// <summary>The station (prefab) this extension belongs to; matched by m_name.</summary>
    public CraftingStation m_craftingStation;

    public float m_maxStationDistance = 5f;

    public void Awake()
    {
        s_allExtensions.Add(this);
    }

    public void OnDestroy()
    {
        s_allExtensions.Remove(this);
    }

    public CraftingStation FindClosestStationInRange(Vector3 point)
    {
        if (!m_craftingStation)
        {
            return null;
        }

        CraftingStation best = null;
        float bestDistance = float.MaxValue;
        foreach (var station in CraftingStation.GetAllStations())
        {
            if (station.m_name != m_craftingStation.m_name || !station.gameObject.activeInHierarchy)
            {
                continue;
            }

            float distance = Vector3.Distance(station.transform.position, point);
            if (distance <= m_maxStationDistance && distance < bestDistance)
            {
                best = station;
                bestDistance = distance;
            }
        }

        return best;
    }

    /// <summary>True when another active extension of the same kind stands within the radius.</summary>
    public bool OtherExtensionInRange(float spaceRequirement)
    {
        s_allExtensions.RemoveAll(e => !e);
        string myName = Utils.GetPrefabName(gameObject);
        foreach (var other in s_allExtensions)
        {
            if (other == this || !other.gameObject.activeInHierarchy || Utils.GetPrefabName(other.gameObject) != myName)
            {
                continue;
            }

            if (Vector3.Distance(other.transform.position, transform.position) < spaceRequirement)
            {
                return true;
            }
        }

        return false;
    }

    public void StartConnectionEffect(CraftingStation station, float f = 1f)
    {
    }

    public void StopConnectionEffect()
    {
    }
}
