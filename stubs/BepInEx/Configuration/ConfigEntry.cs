// Stand-in for BepInEx's ConfigEntryBase and ConfigEntry<T>: one bound setting of a ConfigFile.
using System;
using System.Collections.Generic;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Holds one setting of a ConfigFile: its definition, type, default and current value. New
    /// values pass through the acceptable values' clamp, and a changed value raises SettingChanged
    /// and tells the owning file. The text form converts through TomlTypeConverter, and
    /// WriteDescription writes the comment lines placed above the setting.
    /// </summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            SettingType = settingType ?? throw new ArgumentNullException(nameof(settingType));
            Description = configDescription ?? ConfigDescription.Empty;

            AcceptableValueBase acceptable = Description.AcceptableValues;
            if (acceptable != null && !SettingType.IsAssignableFrom(acceptable.ValueType))
            {
                throw new ArgumentException("The acceptable values are of type " + acceptable.ValueType.Name
                    + ", but the setting " + definition + " is of type " + settingType.Name);
            }

            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        /// <summary>The value as an object; setting it behaves as setting ConfigEntry&lt;T&gt;.Value.</summary>
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        /// <summary>
        /// Sets the value from its text form. Text that does not convert leaves the value as it is
        /// (a warning is logged).
        /// </summary>
        public void SetSerializedValue(string value)
        {
            if (TryConvert(value, out object converted))
            {
                BoxedValue = converted;
            }
        }

        /// <summary>Sets the value without raising SettingChanged or saving (used while binding).</summary>
        internal abstract void SetValueSilently(object value);

        internal bool TryConvert(string text, out object converted)
        {
            // Only FormatException, OverflowException and ArgumentException are caught and logged
            // here; any other conversion exception reaches the caller. BepInEx's
            // SetSerializedValue catches every exception and logs a warning instead.
            try
            {
                converted = TomlTypeConverter.ConvertToValue(text, SettingType);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                ConfigFile.Log.LogWarning("Config value of setting \"" + Definition + "\" could not be parsed and will be ignored. Reason: "
                    + e.Message + "; Value: " + text);
                converted = null;
                return false;
            }
        }

        protected T ClampValue<T>(T value)
        {
            AcceptableValueBase acceptable = Description.AcceptableValues;
            return acceptable == null ? value : (T)acceptable.Clamp(value);
        }

        /// <summary>Saves when the file says so.</summary>
        protected void OnSettingChanged(object sender)
        {
            ConfigFile.OnSettingChanged(sender, this);
        }

        /// <summary>The comment lines written above the setting in the file.</summary>
        internal void WriteDescription(StringBuilder builder)
        {
            if (!string.IsNullOrEmpty(Description.Description))
            {
                builder.Append("## ").Append(Description.Description.Replace("\r\n", "\n").Replace("\n", "\n## ")).AppendLine();
            }

            builder.Append("# Setting type: ").Append(SettingType.Name).AppendLine();
            builder.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).AppendLine();

            if (Description.AcceptableValues != null)
            {
                builder.Append(Description.AcceptableValues.ToDescriptionString()).AppendLine();
            }
            else if (SettingType.IsEnum)
            {
                builder.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).AppendLine();
                if (SettingType.IsDefined(typeof(FlagsAttribute), false))
                {
                    builder.Append("# Multiple values can be set at the same time by separating them with , (e.g. ")
                        .Append(string.Join(", ", FirstNames(SettingType, 2))).Append(')').AppendLine();
                }
            }
        }

        public override string ToString() => Definition + " = " + GetSerializedValue();

        /// <summary>The names of the first values that are not 0, as an example.</summary>
        private static IEnumerable<string> FirstNames(Type enumType, int count)
        {
            int found = 0;
            foreach (object value in Enum.GetValues(enumType))
            {
                if (found == count)
                {
                    yield break;
                }

                if (!value.Equals(Enum.ToObject(enumType, 0)))
                {
                    found++;
                    yield return Enum.GetName(enumType, value);
                }
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue,
            ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _typedValue = ClampValue(defaultValue);
        }

        /// <summary>Raised (sender = this entry) after Value took a different value.</summary>
        public event EventHandler SettingChanged;

        /// <summary>
        /// Setting clamps through the acceptable values; only a resulting value different from the
        /// current one is stored, raises SettingChanged and saves when SaveOnConfigSet.
        /// </summary>
        public T Value
        {
            get => _typedValue;
            set
            {
                T clamped = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_typedValue, clamped))
                {
                    return;
                }

                _typedValue = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        internal override void SetValueSilently(object value)
        {
            _typedValue = ClampValue((T)value);
        }
    }
}
