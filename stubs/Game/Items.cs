// Stand-in for the game's items: ItemDrop (an item lying in the world, with its ItemData and shared
// item definition) and Inventory (a grid of item stacks with a total weight).
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    [System.Serializable]
    public class ItemData
    {
        [System.Serializable]
        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public float m_weight = 1f;

            /// <summary>Set on build tools (the hammer): the pieces the tool can place.</summary>
            public PieceTable m_buildPieces;

            public EffectList m_buildEffect = new EffectList();
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;

        /// <summary>Prefab this item drops as (its name is the item's prefab name).</summary>
        public GameObject m_dropPrefab;

        public float GetWeight() => m_shared.m_weight * m_stack;

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }
    }

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;
    public bool m_autoPickup = true;

    /// <summary>Stuck in tar (cannot be picked up automatically).</summary>
    public bool m_inTar;

    public void Awake()
    {
        if (!m_nview)
        {
            m_nview = GetComponent<ZNetView>();
        }

        if (!m_itemData.m_dropPrefab)
        {
            m_itemData.m_dropPrefab = gameObject;
        }
    }

    public bool InTar() => m_inTar;

    /// <summary>Reads the stack size kept in the ZDO, if any.</summary>
    public void Load()
    {
        if (m_nview && m_nview.IsValid())
        {
            m_itemData.m_stack = m_nview.GetZDO().GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        }
    }

    /// <summary>Only the owner of a valid drop may pick it up.</summary>
    public bool CanPickup(bool autoPickupDelay = true) => m_nview && m_nview.IsValid() && m_nview.IsOwner();

    public void RequestOwn()
    {
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner())
        {
            m_nview.ClaimOwnership();
        }
    }
}

public class Inventory
{
    public int m_width;
    public int m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite background, int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public float GetTotalWeight()
    {
        float total = 0f;
        foreach (var item in m_inventory)
        {
            total += item.GetWeight();
        }

        return total;
    }

    /// <summary>Room for stack units of the item in partly filled stacks of the same name plus free slots.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null)
        {
            return false;
        }

        if (stack <= 0)
        {
            stack = item.m_stack;
        }

        int room = 0;
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var existing in m_inventory)
        {
            if (existing.m_shared.m_name == item.m_shared.m_name)
            {
                room += Mathf.Max(0, maxStack - existing.m_stack);
            }
        }

        room += (m_width * m_height - m_inventory.Count) * maxStack;
        return room >= stack;
    }

    /// <summary>Adds the item, topping up stacks of the same name first; false when it does not fit.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item, item.m_stack))
        {
            return false;
        }

        int left = item.m_stack;
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var existing in m_inventory)
        {
            if (left <= 0)
            {
                break;
            }

            if (existing.m_shared.m_name == item.m_shared.m_name && existing.m_stack < maxStack)
            {
                int moved = Mathf.Min(left, maxStack - existing.m_stack);
                existing.m_stack += moved;
                left -= moved;
            }
        }

        while (left > 0)
        {
            var copy = item.Clone();
            copy.m_stack = Mathf.Min(left, maxStack);
            left -= copy.m_stack;
            m_inventory.Add(copy);
        }

        return true;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (var item in m_inventory)
        {
            if (item.m_shared.m_name == name)
            {
                count += item.m_stack;
            }
        }

        return count;
    }
}
