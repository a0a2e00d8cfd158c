// Stand-in for ConditionalConfigSync's ConfigSync: records which settings a mod registers for syncing; no server here.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ConditionalConfigSync
{
    public enum ConfigSyncMode
    {
        Client,
        Server
    }

    public enum ModRequirementMode
    {
        None,
        AllClients
    }

    /// <summary>One registered setting with the mode and flag it was added with.</summary>
    public sealed class ConfigSyncEntry
    {
        public ConfigSyncEntry(ConfigEntryBase entry, ConfigSyncMode mode, bool synchronized)
        {
            Entry = entry;
            Mode = mode;
            Synchronized = synchronized;
        }

        public ConfigEntryBase Entry { get; }
        public ConfigSyncMode Mode { get; }
        public bool Synchronized { get; }
    }

    public class ConfigSync
    {
        public ConfigSync(string name)
        {
            DisplayName = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }
        public ModRequirementMode ModRequirementMode { get; set; }

        /// <summary>Every added setting in the order added; adding one again replaces its record.</summary>
        public List<ConfigSyncEntry> Entries { get; } = new List<ConfigSyncEntry>();

        /// <summary>Adds the setting; the flag is true for Server mode, false for Client mode.</summary>
        public void AddConfigEntry<T>(ConfigEntry<T> entry, ConfigSyncMode mode)
        {
            AddConfigEntry(entry, mode, mode == ConfigSyncMode.Server);
        }

        public void AddConfigEntry<T>(ConfigEntry<T> entry, ConfigSyncMode mode, bool synchronized)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            var record = new ConfigSyncEntry(entry, mode, synchronized);
            int index = Entries.FindIndex(existing => existing.Entry == entry);
            if (index >= 0)
            {
                Entries[index] = record;
            }
            else
            {
                Entries.Add(record);
            }
        }
    }
}
