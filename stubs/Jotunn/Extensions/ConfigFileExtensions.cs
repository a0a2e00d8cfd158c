// Stand-in for Jotunn's ConfigFile extension BindConfigInOrder: binds a setting with ordering and admin attributes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        /// <summary>Per file: the sections in first-bound order and the settings bound so far in each.</summary>
        private sealed class OrderState
        {
            public readonly List<string> Sections = new List<string>();
            public readonly Dictionary<string, int> SettingsPerSection = new Dictionary<string, int>();
        }

        private static readonly ConditionalWeakTable<ConfigFile, OrderState> States =
            new ConditionalWeakTable<ConfigFile, OrderState>();

        /// <summary>
        /// Binds the setting (returning the existing one when already bound) with the attributes as the
        /// description's tag. The attributes get IsAdminOnly = synced, the custom drawer when given,
        /// with settingOrder an Order of 0, -1, -2... per section in call order (a configuration UI
        /// shows higher Order first), and with sectionOrder a Category "NN - Section" numbered in the
        /// order the sections were first bound (a UI sorts categories by name).
        /// </summary>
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

            OrderState state = States.GetOrCreateValue(config);
            if (!state.Sections.Contains(section))
            {
                state.Sections.Add(section);
            }

            state.SettingsPerSection.TryGetValue(section, out int boundInSection);
            state.SettingsPerSection[section] = boundInSection + 1;

            ConfigurationManagerAttributes attributes = configAttributes ?? new ConfigurationManagerAttributes();
            attributes.IsAdminOnly = synced;
            if (customDrawer != null)
            {
                attributes.CustomDrawer = customDrawer;
            }

            if (settingOrder)
            {
                attributes.Order = -boundInSection;
            }

            if (sectionOrder)
            {
                attributes.Category = (state.Sections.IndexOf(section) + 1).ToString("D2") + " - " + section;
            }

            return config.Bind(definition, defaultValue, new ConfigDescription(description, acceptableValues, attributes));
        }
    }
}
