/*
 * Turns a fixed array of entries into the elements of a radial menu. HasAvailableEntries reports
 * whether any entry is available. InitRadialConfig builds one element per available entry and
 * fills unavailable slots with empty elements only at the top level. It then hands the list to the
 * radial to construct.
 */
using System.Collections.Generic;
using UnityEngine;
using Valheim.UI;

namespace QuaraVel.Core.UI.Radial;

/// <summary>
/// A radial page holding a flat array of entries. At the top level, unavailable entries keep their slot
/// as an empty element.
/// </summary>
public sealed class BuildRadialPage : IRadialConfig
{
    private readonly BuildRadialEntry[] _entries;

    public BuildRadialPage(string name, BuildRadialEntry[] entries)
    {
        LocalizedName = name;
        _entries = entries;
    }

    public string LocalizedName { get; }
    public Sprite Sprite => null;

    public bool HasAvailableEntries
    {
        get
        {
            for (int i = 0; i < _entries.Length; i++)
            {
                // Returns on the first available entry; an empty array yields false.
                if (_entries[i].IsAvailable) return true;
            }
            return false;
        }
    }

    public void InitRadialConfig(RadialBase radial)
    {
        List<RadialMenuElement> elements = new(_entries.Length + 1);
        for (int i = 0; i < _entries.Length; i++)
        {
            BuildRadialEntry entry = _entries[i];
            // Example with entries A available, B unavailable, C available: the top level gets A,
            // empty, C, keeping C in its slot; a nested radial gets only A and C.
            if (entry.IsAvailable)
            {
                elements.Add(entry.CreateElement(radial, this));
            }
            else if (radial.IsTopLevel)
            {
                EmptyElement empty = Object.Instantiate(RadialData.SO.EmptyElement);
                empty.Init();
                elements.Add(empty);
            }
        }
        radial.ConstructRadial(elements);
    }
}
