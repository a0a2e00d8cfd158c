// Stand-in for the ConfigurationManagerAttributes class Jotunn ships: display hints a configuration UI reads from a setting's tags.
using System;
using BepInEx.Configuration;

public sealed class ConfigurationManagerAttributes
{
    /// <summary>Name shown instead of the key.</summary>
    public string DispName;

    /// <summary>Settings with a higher Order are shown first within their category.</summary>
    public int? Order;

    /// <summary>Category shown instead of the section name.</summary>
    public string Category;

    /// <summary>Only an admin may change the value on a server.</summary>
    public bool? IsAdminOnly;

    /// <summary>Whether the setting is shown at all (null = shown).</summary>
    public bool? Browsable;

    /// <summary>Own drawing code for the setting, if any.</summary>
    public Action<ConfigEntryBase> CustomDrawer;
}
