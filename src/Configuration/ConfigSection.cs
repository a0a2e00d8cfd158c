/*
 * Wraps one named section of a BepInEx ConfigFile so that each bind also registers the entry with
 * ModConfig.ConfigSync and records it in a list kept per value type. Client, Conditional and
 * Synced differ only in the mode and flag they pass to AddConfigEntry. All three go through Bind,
 * which writes the entry to the file and appends it to the list that All<T>() exposes.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Extensions;

namespace QuaraVel.Configuration
{
    // Builds entries into one configuration section.
    public sealed class ConfigSection
    {
        private readonly ConfigFile _config;
        private readonly string _name;
        /// <summary>
        /// Maps each value type to a List&lt;ConfigEntry&lt;T&gt;&gt; stored as object, because a
        /// single field has to hold lists of different generic types.
        /// </summary>
        private readonly Dictionary<Type, object> _entriesByType = new Dictionary<Type, object>();

        public ConfigSection(ConfigFile config, string name)
        {
            _config = config;
            _name = name;
        }

        // Per-user presentation and local-only behavior.
        public ConfigEntry<T> Client<T>(string key, T defaultValue, string description, AcceptableValueBase acceptableValues = null, ConfigurationManagerAttributes tags = null)
        {
            // Client is the only helper that forwards tags, so only client entries can carry
            // ConfigurationManager attributes.
            ConfigEntry<T> entry = Bind(key, defaultValue, description, acceptableValues, tags);
            ModConfig.ConfigSync.AddConfigEntry(entry, ConditionalConfigSync.ConfigSyncMode.Client);
            return entry;
        }

        // A server-controlled setting registered without the sync flag.
        public ConfigEntry<T> Conditional<T>(string key, T defaultValue, string description, AcceptableValueBase acceptableValues = null)
        {
            ConfigEntry<T> entry = Bind(key, defaultValue, description, acceptableValues, null);
            ModConfig.ConfigSync.AddConfigEntry(entry, ConditionalConfigSync.ConfigSyncMode.Server, false);
            return entry;
        }

        // A server-controlled setting registered with the sync flag.
        public ConfigEntry<T> Synced<T>(string key, T defaultValue, string description, AcceptableValueBase acceptableValues = null)
        {
            ConfigEntry<T> entry = Bind(key, defaultValue, description, acceptableValues, null);
            ModConfig.ConfigSync.AddConfigEntry(entry, ConditionalConfigSync.ConfigSyncMode.Server, true);
            return entry;
        }

        /// <summary>
        /// Returns the same list that Bind appends to, not a snapshot. For a type that was never
        /// bound, it creates and stores an empty list, so the result is never null.
        /// </summary>
        public IReadOnlyList<ConfigEntry<T>> All<T>()
        {
            return EntriesOf<T>();
        }

        private ConfigEntry<T> Bind<T>(string key, T defaultValue, string description, AcceptableValueBase acceptableValues, ConfigurationManagerAttributes attributes)
        {
            // Registration order is the file order.
            ConfigEntry<T> entry = _config.BindConfigInOrder(_name, key, defaultValue, description, false, true, true, acceptableValues, null, attributes);
            // Appending right after the bind keeps each type's list in bind order.
            EntriesOf<T>().Add(entry);
            return entry;
        }

        private List<ConfigEntry<T>> EntriesOf<T>()
        {
            if (!_entriesByType.TryGetValue(typeof(T), out object list))
            {
                list = new List<ConfigEntry<T>>();
                _entriesByType[typeof(T)] = list;
            }

            // The cast holds because this method is the only writer to the dictionary, and it
            // stores each list under the typeof(T) that matches the list's element type.
            return (List<ConfigEntry<T>>)list;
        }
    }
}
