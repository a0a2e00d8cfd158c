// Stand-in for the game's small helpers: Utils (prefab names, half-degree quantizing), Localization
// ($token replacement from a word table), MaterialMan (per-object material property overrides) and
// ShaderProps (the shader property ids the code uses).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Holds small game helpers: prefab names cut at the first '(' and trimmed, half-degree rounding, a
/// $token word table filled in the constructor and replaced by regex, shader property ids, and a
/// MaterialMan singleton set in Awake that keeps per-object property overrides in dictionaries,
/// dropping them on ResetValue, once a ResetAfter time passes in Update, or when the object is
/// destroyed.
/// </summary>
public static class Utils
{
    /// <summary>The object's name up to its first '(' with trailing spaces removed ("wall (Clone)" gives "wall").</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        if (name == null)
        {
            return "";
        }

        int paren = name.IndexOf('(');
        return (paren >= 0 ? name.Substring(0, paren) : name).TrimEnd();
    }

    /// <summary>The angle as a count of half-degree steps: round(angle * 2).</summary>
    public static int QuantizeHalfDegrees(float angle) => Mathf.RoundToInt(angle * 2f);
}

public class Localization
{
    private static Localization s_instance;

    private static readonly Regex TokenPattern = new Regex(@"\$[A-Za-z0-9_]+", RegexOptions.Compiled);

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance => s_instance ??= new Localization();

    public Localization()
    {
        AddWord("msg_nobuildzone", "A mystical force prevents building here");
        AddWord("msg_blocked", "Something is in the way");
        AddWord("msg_privatezone", "This area is protected by a ward");
        AddWord("msg_needspace", "Needs more space");
        AddWord("msg_noteleportarea", "Must be placed in a teleport area");
        AddWord("msg_invalidplacement", "Invalid placement");
        AddWord("msg_extensionmissingstation", "Must be placed near its crafting station");
        AddWord("msg_missingstation", "Needs a crafting station in range");
        AddWord("msg_wrongbiome", "Cannot be built in this biome");
        AddWord("msg_needcultivated", "Needs cultivated ground");
        AddWord("msg_needdirt", "Needs bare ground");
        AddWord("msg_notindungeon", "Cannot be built indoors here");
        AddWord("msg_snowtoodeep", "The snow is too deep to reach the ground");
        AddWord("msg_nosnow", "Needs deep snow");
        AddWord("msg_cantremovenow", "Cannot be removed right now");
        AddWord("msg_inuse", "Someone is using it");
        AddWord("msg_added", "Picked up");
        AddWord("inventory_full", "Inventory is full");
        AddWord("se_encumbered_start", "You are carrying too much");
        AddWord("button_lmb", "Left Mouse");
        AddWord("button_rmb", "Right Mouse");
        AddWord("button_mmb", "Middle Mouse");
    }

    /// <summary>Adds or replaces a word; the key is written without '$'.</summary>
    public void AddWord(string key, string text)
    {
        m_words[key.TrimStart('$')] = text;
    }

    /// <summary>Replaces each $token with its word, or with the token's name when the table lacks it.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
        {
            return text;
        }

        return TokenPattern.Replace(text, match =>
        {
            string key = match.Value.Substring(1);
            return m_words.TryGetValue(key, out var word) ? word : key;
        });
    }
}

public static class ShaderProps
{
    public static int _Color = Shader.PropertyToID("_Color");
    public static int _EmissionColor = Shader.PropertyToID("_EmissionColor");
}

public class MaterialMan : MonoBehaviour
{
    public static MaterialMan instance;

    private readonly Dictionary<GameObject, Dictionary<int, object>> m_overrides = new Dictionary<GameObject, Dictionary<int, object>>();
    private readonly Dictionary<GameObject, float> m_resetTimes = new Dictionary<GameObject, float>();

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

    /// <summary>Overrides a material property on every renderer of the object.</summary>
    public void SetValue<T>(GameObject go, int nameId, T value, bool flag = false)
    {
        if (!go)
        {
            return;
        }

        if (!m_overrides.TryGetValue(go, out var values))
        {
            values = new Dictionary<int, object>();
            m_overrides[go] = values;
        }

        // In this stub the value is only recorded for TryGetValue: the flag is ignored and no
        // renderer or material changes, unlike the game's MaterialMan, which applies overrides to
        // the object's renderers.
        values[nameId] = value;
    }

    public void ResetValue(GameObject go, int nameId)
    {
        if (go && m_overrides.TryGetValue(go, out var values))
        {
            values.Remove(nameId);
            if (values.Count == 0)
            {
                m_overrides.Remove(go);
            }
        }
    }

    /// <summary>Drops every override of the object once Time.time passes the given time.</summary>
    public void ResetAfter(GameObject go, float time)
    {
        if (go)
        {
            m_resetTimes[go] = time;
        }
    }

    public bool TryGetValue<T>(GameObject go, int nameId, out T value)
    {
        value = default;
        if (go && m_overrides.TryGetValue(go, out var values) && values.TryGetValue(nameId, out var boxed) && boxed is T typed)
        {
            value = typed;
            return true;
        }

        return false;
    }

    public void Update()
    {
        if (m_resetTimes.Count == 0)
        {
            return;
        }

        var due = new List<GameObject>();
        foreach (var pair in m_resetTimes)
        {
            if (!pair.Key || Time.time >= pair.Value)
            {
                due.Add(pair.Key);
            }
        }

        foreach (var go in due)
        {
            m_resetTimes.Remove(go);
            m_overrides.Remove(go);
        }

        // Destroyed objects drop out as well.
        var dead = new List<GameObject>();
        foreach (var go in m_overrides.Keys)
        {
            if (!go)
            {
                dead.Add(go);
            }
        }

        foreach (var go in dead)
        {
            m_overrides.Remove(go);
        }
    }
}
