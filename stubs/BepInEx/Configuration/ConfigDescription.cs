// Stand-in for BepInEx's ConfigDescription: a setting's text and acceptable values.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        /// <summary>
        /// This stub drops the tags, whereas BepInEx keeps them in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }
}
