// Stand-in for the game's networked scene: ZNetView (the component tying a GameObject to its ZDO)
// and ZNetScene (the prefab registry by name hash; creates objects from ZDOs, finds and destroys
// them, and tells whether a point lies in the active area around the local player).
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    /// <summary>The ZDO the next ZNetView to wake takes (set by ZNetScene.CreateObject).</summary>
    public static ZDO m_initZDO;
    public static bool m_useInitZDO;

    private ZDO m_zdo;

    public void Awake()
    {
        if (m_useInitZDO && m_initZDO != null)
        {
            SetZDO(m_initZDO);
            m_initZDO = null;
            m_useInitZDO = false;
        }

        LinkSiblings();
    }

    public void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance)
        {
            ZNetScene.instance.RemoveInstance(m_zdo, this);
        }
    }

    /// <summary>Attaches the ZDO (ZNetScene does this when it creates the object).</summary>
    public void SetZDO(ZDO zdo)
    {
        m_zdo = zdo;
        LinkSiblings();
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null && m_zdo.IsValid;

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid() && ZDOMan.instance != null)
        {
            m_zdo.SetOwner(ZDOMan.instance.GetSessionID());
        }
    }

    // Components on the same object read their ZNetView from a field, whichever was added first.
    private void LinkSiblings()
    {
        if (TryGetComponent(out Piece piece)) piece.m_nview = this;
        if (TryGetComponent(out WearNTear wear)) wear.m_nview = this;
        if (TryGetComponent(out ItemDrop drop)) drop.m_nview = this;
        if (TryGetComponent(out Character character)) character.m_nview = this;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Prefabs that objects are created from, found by the stable hash of their name.</summary>
    public List<GameObject> m_prefabs = new List<GameObject>();

    /// <summary>Half-width, in 64 m zones, of the active area around the local player.</summary>
    public int m_activeArea = 2;

    /// <summary>Used as the area centre when there is no local player.</summary>
    public Vector3 m_referencePosition = Vector3.zero;

    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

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

    /// <summary>Adds a prefab (keep prefabs inactive so their colliders stay out of physics).</summary>
    public void AddPrefab(GameObject prefab)
    {
        if (!m_prefabs.Contains(prefab))
        {
            m_prefabs.Add(prefab);
        }

        m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out var prefab) && prefab)
        {
            return prefab;
        }

        foreach (var candidate in m_prefabs)
        {
            if (candidate && candidate.name.GetStableHashCode() == hash)
            {
                m_namedPrefabs[hash] = candidate;
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Instantiates the prefab registered for the ZDO's prefab hash at the ZDO's pose, active, and
    /// gives its ZNetView that ZDO. Returns null when no prefab is registered for the hash.
    /// </summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (!prefab)
        {
            return null;
        }

        ZNetView.m_initZDO = zdo;
        ZNetView.m_useInitZDO = true;
        GameObject go;
        try
        {
            go = Object.Instantiate(prefab);
            go.name = prefab.name;
            go.transform.SetPositionAndRotation(zdo.GetPosition(), zdo.GetRotation());
            if (!go.activeSelf)
            {
                go.SetActive(true);
            }
        }
        finally
        {
            ZNetView.m_initZDO = null;
            ZNetView.m_useInitZDO = false;
        }

        ZNetView view = go.GetComponent<ZNetView>();
        if (!view)
        {
            view = go.AddComponent<ZNetView>();
        }

        if (view.GetZDO() != zdo)
        {
            view.SetZDO(zdo);
        }

        m_instances[zdo] = view;
        return go;
    }

    /// <summary>Host helper: a new ZDO for the named prefab at the pose, then CreateObject.</summary>
    public GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation)
    {
        ZDO zdo = ZDOMan.instance.CreateNewZDO(position, prefabName.GetStableHashCode());
        zdo.SetRotation(rotation);
        GameObject go = CreateObject(zdo);
        if (!go)
        {
            ZDOMan.instance.DestroyZDO(zdo);
        }

        return go;
    }

    public ZNetView FindInstance(ZDO zdo)
    {
        if (zdo != null && m_instances.TryGetValue(zdo, out var view) && view)
        {
            return view;
        }

        return null;
    }

    /// <summary>Every live networked object this scene created.</summary>
    public List<ZNetView> GetInstances()
    {
        var result = new List<ZNetView>();
        foreach (var view in m_instances.Values)
        {
            if (view)
            {
                result.Add(view);
            }
        }

        return result;
    }

    /// <summary>Destroys the object and its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        if (!go)
        {
            return;
        }

        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            ZDO zdo = view.GetZDO();
            m_instances.Remove(zdo);
            ZDOMan.instance?.DestroyZDO(zdo);
        }

        Object.Destroy(go);
    }

    internal void RemoveInstance(ZDO zdo, ZNetView view)
    {
        if (m_instances.TryGetValue(zdo, out var current) && ReferenceEquals(current, view))
        {
            m_instances.Remove(zdo);
        }
    }

    /// <summary>True when the point's zone is more than m_activeArea zones from the local player's.</summary>
    public bool OutsideActiveArea(Vector3 point)
    {
        Vector3 centre = Player.m_localPlayer ? Player.m_localPlayer.transform.position : m_referencePosition;
        Vector2s a = ZoneSystem.GetZone(point);
        Vector2s b = ZoneSystem.GetZone(centre);
        return System.Math.Abs(a.x - b.x) > m_activeArea || System.Math.Abs(a.y - b.y) > m_activeArea;
    }
}
