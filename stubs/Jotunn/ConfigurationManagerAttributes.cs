// Stand-in for the ConfigurationManagerAttributes class Jotunn ships: display hints a configuration UI reads from a setting's tags.

public sealed class ConfigurationManagerAttributes
{
    /// <summary>Name shown instead of the key.</summary>
    public string DispName;
}
