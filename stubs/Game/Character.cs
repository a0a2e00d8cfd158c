// Stand-in for the game's Character (a living creature: death, status effects, its collider, and the
// list of characters near a point) and Humanoid (a character with an inventory and a held item).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    /// <summary>World boxes that count as indoors (dungeons and the like).</summary>
    public static List<Bounds> s_interiorVolumes = new List<Bounds>();

    public ZNetView m_nview;

    /// <summary>Invoked once when the character dies.</summary>
    public Action m_onDeath;

    public bool m_dead;

    private SEMan m_seman;

    public virtual void Awake()
    {
        if (!m_nview)
        {
            m_nview = GetComponent<ZNetView>();
        }

        if (!s_characters.Contains(this))
        {
            s_characters.Add(this);
        }

        m_seman ??= new SEMan();
    }

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters()
    {
        s_characters.RemoveAll(c => !c);
        return s_characters;
    }

    /// <summary>Adds every active character within radius of the point.</summary>
    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (var character in GetAllCharacters())
        {
            if (character.gameObject.activeInHierarchy && Vector3.Distance(character.transform.position, point) <= radius)
            {
                characters.Add(character);
            }
        }
    }

    public static bool InInterior(Vector3 position)
    {
        foreach (var volume in s_interiorVolumes)
        {
            if (volume.Contains(position))
            {
                return true;
            }
        }

        return false;
    }

    public Collider GetCollider() => GetComponent<Collider>();

    public virtual bool IsDead() => m_dead;

    /// <summary>Kills the character (once) and invokes m_onDeath.</summary>
    public virtual void Die()
    {
        if (m_dead)
        {
            return;
        }

        m_dead = true;
        m_onDeath?.Invoke();
    }

    public SEMan GetSEMan() => m_seman ??= new SEMan();

    public ZDOID GetZDOID() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);

    /// <summary>The item in the right hand (a tool or weapon), or null.</summary>
    public ItemDrop.ItemData m_rightItem;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    /// <summary>Puts the item in the right hand (the previous one is put away).</summary>
    public virtual bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return false;
        }

        m_rightItem = item;
        OnEquipmentChanged();
        return true;
    }

    public virtual void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null || m_rightItem != item)
        {
            return;
        }

        m_rightItem = null;
        OnEquipmentChanged();
    }

    protected virtual void OnEquipmentChanged()
    {
    }
}
