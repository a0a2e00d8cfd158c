// Stand-in for the game's effects and status effects: EffectList (prefabs spawned at a pose),
// StatusEffect / SE_Demister, SEMan (a character's active status effects) and Demister (the
// component that clears mist around it).
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EffectList
{
    [System.Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>Instantiates every enabled effect prefab at the pose (attached to parent when asked).</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID characterId = default)
    {
        var created = new List<GameObject>();
        foreach (var effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || !effect.m_prefab)
            {
                continue;
            }

            GameObject go = Object.Instantiate(effect.m_prefab);
            go.name = effect.m_prefab.name;
            go.transform.SetPositionAndRotation(basePos, baseRot);
            if (effect.m_attach && baseParent)
            {
                go.transform.SetParent(baseParent, true);
            }

            if (!go.activeSelf)
            {
                go.SetActive(true);
            }

            created.Add(go);
        }

        return created.ToArray();
    }
}

public class StatusEffect
{
    public string m_name = "";
    public float m_ttl;
    public float m_time;

    public int NameHash() => m_name.GetStableHashCode();

    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;
}

public class SE_Demister : StatusEffect
{
}

public class SEMan
{
    /// <summary>Name hash of the "Resting" effect (comfort near a fire and a seat).</summary>
    public static int s_statusEffectResting = "Resting".GetStableHashCode();

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public bool HaveStatusEffect(int nameHash)
    {
        foreach (var effect in m_statusEffects)
        {
            if (effect.NameHash() == nameHash)
            {
                return true;
            }
        }

        return false;
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(e => e.NameHash() == nameHash);

    /// <summary>Adds the effect unless one of the same name is active (then its time restarts).</summary>
    public StatusEffect AddStatusEffect(StatusEffect effect)
    {
        StatusEffect existing = GetStatusEffect(effect.NameHash());
        if (existing != null)
        {
            existing.m_time = 0f;
            return existing;
        }

        effect.m_time = 0f;
        m_statusEffects.Add(effect);
        return effect;
    }

    public bool RemoveStatusEffect(int nameHash) => m_statusEffects.RemoveAll(e => e.NameHash() == nameHash) > 0;

    /// <summary>Advances effect time and drops the ones whose time ran out.</summary>
    public void Update(float dt)
    {
        foreach (var effect in m_statusEffects)
        {
            effect.m_time += dt;
        }

        m_statusEffects.RemoveAll(e => e.IsDone());
    }
}

public class Demister : MonoBehaviour
{
}
