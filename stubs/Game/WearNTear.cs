// Stand-in for the game's WearNTear (a piece's health and structural support) and WearNTearUpdater
// (the component that runs the wear pass over every piece, a batch a frame, then sleeps).
using System.Collections.Generic;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();
    private static readonly Collider[] s_overlapBuffer = new Collider[64];
    private static readonly HashSet<WearNTear> s_supportVisiting = new HashSet<WearNTear>();

    public ZNetView m_nview;

    /// <summary>Maximum (and starting) health; the live value is the ZDO's s_health when set.</summary>
    public float m_health = 100f;

    /// <summary>Support of a piece resting on the ground; others get a neighbour's support minus m_supportLoss.</summary>
    public float m_maxSupport = 100f;
    public float m_supportLoss = 10f;
    public float m_minSupport = 10f;

    /// <summary>Time until which the highlight stays on (set by Highlight()).</summary>
    public float m_highlightUntil;

    private float m_support;
    private bool m_supportValid;

    public void Awake()
    {
        if (!m_nview)
        {
            m_nview = GetComponent<ZNetView>();
        }

        s_allInstances.Add(this);
    }

    public void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    public static List<WearNTear> GetAllInstances()
    {
        s_allInstances.RemoveAll(w => !w);
        return s_allInstances;
    }

    public float GetMaxSupport() => m_maxSupport;

    public float GetSupport()
    {
        if (!m_supportValid)
        {
            UpdateSupport();
        }

        return m_support;
    }

    public bool HaveSupport() => GetSupport() >= m_minSupport;

    public void ClearCachedSupport()
    {
        m_supportValid = false;
    }

    /// <summary>Resets health and support for a freshly placed piece.</summary>
    public void OnPlaced()
    {
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }

        ClearCachedSupport();
    }

    /// <summary>
    /// Full support when the piece rests on the ground (its bottom at or under the terrain surface,
    /// or a short ray down from the middle of its colliders hits terrain or static ground);
    /// otherwise the best support among touching pieces minus m_supportLoss, never below 0.
    /// </summary>
    public void UpdateSupport()
    {
        if (!s_supportVisiting.Add(this))
        {
            return;
        }

        try
        {
            m_support = ComputeSupport();
            m_supportValid = true;
            if (m_nview && m_nview.IsValid() && m_nview.IsOwner())
            {
                m_nview.GetZDO().Set(ZDOVars.s_support, m_support);
            }
        }
        finally
        {
            s_supportVisiting.Remove(this);
        }
    }

    /// <summary>Breaks the piece (owner only) when it has no support.</summary>
    public void UpdateWear(float time)
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }

        if (!HaveSupport())
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, 0f);
            Remove();
        }
    }

    /// <summary>Destroys the piece through ZNetScene.</summary>
    public void Remove()
    {
        if (ZNetScene.instance)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>Turns the build highlight on for a short while (kept on by calling it every frame).</summary>
    public void Highlight()
    {
        m_highlightUntil = Time.time + 0.2f;
        if (MaterialMan.instance)
        {
            MaterialMan.instance.ResetAfter(gameObject, m_highlightUntil);
        }
    }

    private float ComputeSupport()
    {
        if (!TryGetBounds(out Bounds bounds))
        {
            return m_maxSupport;
        }

        // On the ground: the bottom is at (or under) the terrain surface, or a short ray down from
        // the middle hits terrain or static ground.
        Vector3 origin = bounds.center;
        if (ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(origin, out float ground) &&
            bounds.min.y <= ground + 0.3f)
        {
            return m_maxSupport;
        }

        int groundMask = LayerMask.GetMask("terrain", "static_solid", "Default");
        if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, bounds.extents.y + 0.3f, groundMask) &&
            !hit.collider.transform.IsChildOf(transform))
        {
            return m_maxSupport;
        }

        float best = 0f;
        float radius = Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z)) + 0.2f;
        int count = Physics.OverlapSphereNonAlloc(origin, radius, s_overlapBuffer, LayerMask.GetMask("piece", "piece_nonsolid"));
        for (int i = 0; i < count; i++)
        {
            WearNTear other = s_overlapBuffer[i].GetComponentInParent<WearNTear>();
            if (!other || other == this || s_supportVisiting.Contains(other))
            {
                continue;
            }

            float support = other.m_supportValid ? other.m_support : other.GetSupport();
            best = Mathf.Max(best, support - m_supportLoss);
        }

        System.Array.Clear(s_overlapBuffer, 0, count);
        return Mathf.Max(0f, best);
    }

    private bool TryGetBounds(out Bounds bounds)
    {
        var colliders = new List<Collider>();
        GetComponentsInChildren(false, colliders);
        bounds = default;
        bool found = false;
        foreach (var collider in colliders)
        {
            if (!collider || !collider.enabled || collider.isTrigger)
            {
                continue;
            }

            if (!found)
            {
                bounds = collider.bounds;
                found = true;
            }
            else
            {
                bounds.Encapsulate(collider.bounds);
            }
        }

        return found;
    }
}

public class WearNTearUpdater : MonoBehaviour
{
    /// <summary>No pass runs before this time.</summary>
    public float m_sleepUntil;

    /// <summary>When the running pass ends, m_sleepUntil becomes this.</summary>
    public float m_sleepUntilNext;

    /// <summary>Next piece of the running pass.</summary>
    public int m_index;

    public int m_updatesPerFrame = 50;
    public float m_passInterval = 1f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Update()
    {
        float time = Time.time;
        if (time < m_sleepUntil)
        {
            return;
        }

        List<WearNTear> all = WearNTear.GetAllInstances();
        m_index = Mathf.Clamp(m_index, 0, all.Count);
        if (m_index == 0)
        {
            m_sleepUntilNext = time + m_passInterval;
        }

        // A copy, since a piece may break (and leave the list) during its update.
        int end = Mathf.Min(m_index + m_updatesPerFrame, all.Count);
        var batch = all.GetRange(m_index, Mathf.Max(0, end - m_index));
        foreach (var wear in batch)
        {
            if (wear && wear.enabled && wear.gameObject.activeInHierarchy)
            {
                wear.UpdateWear(time);
            }
        }

        m_index = end;
        if (m_index >= WearNTear.GetAllInstances().Count)
        {
            m_index = 0;
            m_sleepUntil = m_sleepUntilNext;
        }
    }
}
