// Stand-in for the game's Piece (a buildable object and its placement rules) and PieceTable (a build
// tool's list of piece prefabs with the current selection).
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        BuildingWorkbench,
        BuildingStonecutter,
        Furniture,
        Feasts,
        Food,
        Meads,
        All = 100
    }

    public string m_name = "";
    public PieceCategory m_category = PieceCategory.Misc;

    /// <summary>The station (a prefab's CraftingStation) that must be in range to build or remove it; null for none.</summary>
    public CraftingStation m_craftingStation;

    public ZNetView m_nview;
    public EffectList m_placeEffect = new EffectList();

    public bool m_canBeRemoved = true;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_vegetationGroundOnly;
    public bool m_waterPiece;
    public bool m_noInWater;
    public bool m_notOnTiltingSurface;
    public bool m_noClipping = true;
    public bool m_onlyInTeleportArea;
    public bool m_allowedInDungeons;
    public bool m_allowedInDeepSnow = true;
    public bool m_requireDeepSnow;
    public Heightmap.Biome m_onlyInBiome = Heightmap.Biome.None;
    public float m_spaceRequirement;
    public float m_blockRadius;
    public List<Piece> m_blockingPieces = new List<Piece>();

    /// <summary>Player id of the builder (0 when placed by the world).</summary>
    public long m_creator;

    /// <summary>True while the game's red "invalid placement" highlight is on.</summary>
    public bool m_invalidPlacementHighlight;

    public void Awake()
    {
        if (!m_nview)
        {
            m_nview = GetComponent<ZNetView>();
        }
    }

    /// <summary>False for a piece marked so, and while a container on it still holds items.</summary>
    public bool CanBeRemoved()
    {
        Container container = GetComponentInChildren<Container>();
        return m_canBeRemoved && !(container && container.m_inventory.GetAllItems().Count > 0);
    }

    public long GetCreator()
    {
        if (m_nview && m_nview.IsValid())
        {
            return m_nview.GetZDO().GetLong(ZDOVars.s_creator, m_creator);
        }

        return m_creator;
    }

    public void SetCreator(long creator)
    {
        m_creator = creator;
        if (m_nview && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_creator, creator);
        }
    }

    /// <summary>Snap points: children named "_snappoint" (or starting with it), in child order.</summary>
    public void GetSnapPoints(List<Transform> points)
    {
        foreach (Transform child in transform)
        {
            if (child.name.StartsWith("_snappoint", System.StringComparison.OrdinalIgnoreCase))
            {
                points.Add(child);
            }
        }
    }

    public void SetInvalidPlacementHeightlight(bool enabled)
    {
        m_invalidPlacementHighlight = enabled;
        if (MaterialMan.instance)
        {
            if (enabled)
            {
                MaterialMan.instance.SetValue(gameObject, ShaderProps._Color, new Color(1f, 0f, 0f, 1f), true);
            }
            else
            {
                MaterialMan.instance.ResetValue(gameObject, ShaderProps._Color);
            }
        }
    }
}

public class PieceTable : MonoBehaviour
{
    /// <summary>Piece prefabs (each with a Piece component), in menu order.</summary>
    public List<GameObject> m_pieces = new List<GameObject>();

    /// <summary>Selected slot: x is the index in m_pieces, y the category row (always 0 here).</summary>
    public Vector2Int m_selectedPiece = new Vector2Int(0, 0);

    public Vector2Int GetSelectedIndex() => m_selectedPiece;

    public GameObject GetSelectedPrefab()
    {
        int index = m_selectedPiece.x;
        return index >= 0 && index < m_pieces.Count ? m_pieces[index] : null;
    }

    public Piece GetSelectedPiece()
    {
        GameObject prefab = GetSelectedPrefab();
        return prefab ? prefab.GetComponent<Piece>() : null;
    }

    public void SetSelected(Vector2Int p)
    {
        m_selectedPiece = p;
    }

    /// <summary>Finds the slot of a piece (or a placed copy of it) by prefab name.</summary>
    public bool GetPieceIndex(Piece piece, out Vector2Int index, out int category)
    {
        index = Vector2Int.zero;
        category = 0;
        if (!piece)
        {
            return false;
        }

        string name = Utils.GetPrefabName(piece.gameObject);
        for (int i = 0; i < m_pieces.Count; i++)
        {
            if (m_pieces[i] && m_pieces[i].name == name)
            {
                index = new Vector2Int(i, 0);
                return true;
            }
        }

        return false;
    }
}
