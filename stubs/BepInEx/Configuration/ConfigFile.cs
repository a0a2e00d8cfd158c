// Stand-in for BepInEx's ConfigFile: binds settings and reads/writes them as a .cfg text file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Settings are kept, and written, in the order they were bound; sections in the order their
    /// first setting was bound. Values read from the file that no bound setting claims (orphans)
    /// are kept and written back under their sections.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly BepInPlugin _ownerMetadata;
        private readonly OrderedDictionary<ConfigDefinition, ConfigEntryBase> _entries =
            new OrderedDictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly OrderedDictionary<ConfigDefinition, string> _orphans =
            new OrderedDictionary<ConfigDefinition, string>();
        private int _savingSuspended;
        private bool _saveSkipped;

        /// <summary>Reads the file when it exists, else writes it when saveOnInit.</summary>
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null)
            {
                throw new ArgumentNullException(nameof(configPath));
            }

            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;

            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>When on, binding a new setting and changing a value write the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public int Count => _entries.Count;

        /// <summary>Definitions of the bound settings, in binding order.</summary>
        public ICollection<ConfigDefinition> Keys => _entries.Keys;

        /// <summary>Write time and length the file had right after this object last wrote it.</summary>
        internal DateTime LastSavedWriteTimeUtc { get; private set; }
        internal long LastSavedLength { get; private set; } = -1;

        public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            if (_entries.TryGetValue(configDefinition, out ConfigEntryBase found) && found is ConfigEntry<T> typed)
            {
                entry = typed;
                return true;
            }

            entry = null;
            return false;
        }

        /// <summary>
        /// Returns the setting already bound under this definition, else binds a new one whose value
        /// is the file's (converted, then clamped by the acceptable values) or the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue,
            ConfigDescription configDescription = null)
        {
            if (configDefinition == null)
            {
                throw new ArgumentNullException(nameof(configDefinition));
            }

            if (!TomlTypeConverter.CanConvert(typeof(T)))
            {
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            }

            if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            {
                if (existing is ConfigEntry<T> typed)
                {
                    return typed;
                }

                throw new ArgumentException("Setting " + configDefinition + " is already bound with type "
                    + existing.SettingType.Name + ", not " + typeof(T).Name);
            }

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            if (_orphans.TryGetValue(configDefinition, out string text))
            {
                _orphans.Remove(configDefinition);
                if (entry.TryConvert(text, out object converted))
                {
                    entry.SetValueSilently(converted);
                }
            }

            _entries.Add(configDefinition, entry);

            if (SaveOnConfigSet)
            {
                Save();
            }

            return entry;
        }

        /// <summary>
        /// Re-reads the file: every bound setting found there takes the file's value (raising
        /// SettingChanged when it changed); the rest of the file is kept as orphans. Nothing is
        /// saved meanwhile; a change that asked for a save writes the file once at the end.
        /// </summary>
        public void Reload()
        {
            _savingSuspended++;
            try
            {
                _orphans.Clear();
                if (File.Exists(ConfigFilePath))
                {
                    Read(File.ReadAllLines(ConfigFilePath));
                }

                // A copy: a SettingChanged handler may bind further settings.
                var bound = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>(_entries);
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in bound)
                {
                    if (_orphans.TryGetValue(pair.Key, out string text))
                    {
                        _orphans.Remove(pair.Key);
                        pair.Value.SetSerializedValue(text);
                    }
                }
            }
            finally
            {
                _savingSuspended--;
            }

            if (_saveSkipped)
            {
                Save();
            }
        }

        /// <summary>Writes every bound setting and every orphan to the file.</summary>
        public void Save()
        {
            _saveSkipped = _savingSuspended > 0;
            if (_saveSkipped)
            {
                return;
            }

            var builder = new StringBuilder();
            if (_ownerMetadata != null)
            {
                builder.Append("## Settings file was created by plugin ").Append(_ownerMetadata.Name)
                    .Append(" v").Append(_ownerMetadata.Version).AppendLine();
                builder.Append("## Plugin GUID: ").Append(_ownerMetadata.GUID).AppendLine();
                builder.AppendLine();
            }

            foreach (string section in SectionsInOrder())
            {
                builder.Append('[').Append(section).Append(']').AppendLine();

                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in _entries)
                {
                    if (pair.Key.Section != section)
                    {
                        continue;
                    }

                    builder.AppendLine();
                    pair.Value.WriteDescription(builder);
                    builder.Append(pair.Key.Key).Append(" = ").Append(pair.Value.GetSerializedValue()).AppendLine();
                }

                foreach (KeyValuePair<ConfigDefinition, string> pair in _orphans)
                {
                    if (pair.Key.Section != section)
                    {
                        continue;
                    }

                    builder.AppendLine();
                    builder.Append(pair.Key.Key).Append(" = ").Append(pair.Value).AppendLine();
                }

                builder.AppendLine();
            }

            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(ConfigFilePath, builder.ToString());
            var written = new FileInfo(ConfigFilePath);
            LastSavedWriteTimeUtc = written.LastWriteTimeUtc;
            LastSavedLength = written.Length;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Called by a setting whose value changed: saves if asked to.</summary>
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (SaveOnConfigSet)
            {
                Save();
            }
        }

        /// <summary>Reads "[Section]" headers and "Key = value" lines into the orphans; comments are skipped.</summary>
        private void Read(string[] lines)
        {
            string section = "";
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }

                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                ConfigDefinition definition;
                try
                {
                    definition = new ConfigDefinition(section, key);
                }
                catch (ArgumentException)
                {
                    Log.LogWarning("Skipping unreadable line in " + ConfigFilePath + ": " + rawLine);
                    continue;
                }

                _orphans[definition] = value;
            }
        }

        private List<string> SectionsInOrder()
        {
            var sections = new List<string>();
            foreach (ConfigDefinition definition in _entries.Keys)
            {
                if (!sections.Contains(definition.Section))
                {
                    sections.Add(definition.Section);
                }
            }

            foreach (ConfigDefinition definition in _orphans.Keys)
            {
                if (!sections.Contains(definition.Section))
                {
                    sections.Add(definition.Section);
                }
            }

            return sections;
        }
    }
}
