// Stand-in for Jotunn's ConfigFile extension BindConfigInOrder: binds a setting.
using System;
using BepInEx.Configuration;

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        /// <summary>Binds the setting (returning the existing one when already bound).</summary>
        public static ConfigEntry<T> BindConfigInOrder<T>(
            this ConfigFile config,
            string section,
            string key,
            T defaultValue,
            string description,
            bool synced = true,
            bool sectionOrder = true,
            bool settingOrder = true,
            AcceptableValueBase acceptableValues = null,
            Action<ConfigEntryBase> customDrawer = null,
            ConfigurationManagerAttributes configAttributes = null)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            var definition = new ConfigDefinition(section, key);
            if (config.TryGetEntry(definition, out ConfigEntry<T> existing))
            {
                return existing;
            }

            // synced, sectionOrder, settingOrder, customDrawer and configAttributes are ignored
            // here, while Jotunn turns them into ConfigurationManagerAttributes (admin-only sync
            // and display order).
            return config.Bind(definition, defaultValue, new ConfigDescription(description, acceptableValues));
        }
    }
}
