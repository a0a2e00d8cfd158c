// Stand-in for BepInEx's ConfigDefinition: the section and key that name a setting.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        private static readonly char[] InvalidChars = { '=', '\n', '\r', '\t', '\\', '"', '\'', '[', ']' };

        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section));
            Check(key, nameof(key));
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other is not null
                && string.Equals(Section, other.Section, StringComparison.Ordinal)
                && string.Equals(Key, other.Key, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode() => HashCode.Combine(Section, Key);

        public static bool operator ==(ConfigDefinition left, ConfigDefinition right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(ConfigDefinition left, ConfigDefinition right) => !(left == right);

        public override string ToString() => Section + "." + Key;

        private static void Check(string value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            if (value.Trim() != value)
            {
                throw new ArgumentException("Cannot start or end with whitespace: \"" + value + "\"", name);
            }

            if (value.IndexOfAny(InvalidChars) >= 0)
            {
                throw new ArgumentException("Cannot contain any of = \\n \\r \\t \\ \" ' [ ]: \"" + value + "\"", name);
            }
        }
    }
}
