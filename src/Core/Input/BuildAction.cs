using System;
using BepInEx.Configuration;
using QuaraVel.Configuration;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Managers;
using GButton = Jotunn.Managers.InputManager.GamepadButton;

namespace QuaraVel.Core.Input
{
    /// <summary>
    /// Gamepad bindings for a build action: default chord button plus an optional <see cref="Description"/>
    /// override forwarded as the config annotation (falls back to the keyboard entry's description). Keyboard
    /// bindings live on <see cref="BuildAction"/>; a gamepad button is a single value, configurable per action.
    /// </summary>
    /// <param name="DefaultButton">Default gamepad button for the action.</param>
    /// <param name="Description">
    /// Optional gamepad-specific config annotation. Null (the default) reuses the keyboard description; supply text
    /// only when the control scheme differs.
    /// </param>
    public record struct GamepadBinding(GButton DefaultButton, string? Description = null);

    /// <summary>
    /// A mod-owned, runtime-rebindable input action backed by a KeyCode. Carries the metadata needed to bind it
    /// as a <see cref="BepInEx.Configuration.KeyboardShortcut"/> config entry and register it as a Jotunn
    /// button.
    ///
    /// A BuildAction whose DefaultKey is <see cref="KeyCode.None"/> is key-less: it gets no keyboard config entry
    /// and no registered button.
    /// </summary>
    public sealed class BuildAction
    {
        public BuildAction(
            string name,
            string displayName,
            KeyCode key,
            string description,
            Action<Player>? onPressed = null,
            Func<bool>? isAvailable = null,
            GamepadBinding? gamepad = null,
            BuildAction? shadows = null)
        {
            Name = name;
            DisplayName = displayName;
            DefaultKey = key;
            Description = description;
            OnPressed = onPressed;
            // A missing availability check falls back to one shared always-true delegate, so
            // IsAvailable is never null.
            IsAvailable = isAvailable ?? AlwaysAvailable;
            Gamepad = gamepad;
            GamepadStandIn = shadows;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public KeyCode DefaultKey { get; }
        public string Description { get; }
        public Action<Player>? OnPressed { get; }
        public Func<bool> IsAvailable { get; }
        public GamepadBinding? Gamepad { get; }
        /// <summary>
        /// Alternate action that stands in for this one on the gamepad. Null when there is none.
        /// </summary>
        public BuildAction? GamepadStandIn { get; }

        /// <summary>Whether the action has a default key (as opposed to key-less).</summary>
        public bool HasKey => DefaultKey != KeyCode.None;

        /// <summary>
        /// Null for key-less actions and until BindConfig runs.
        /// </summary>
        public ConfigEntry<KeyboardShortcut>? Key { get; private set; }
        /// <summary>
        /// Null for key-less actions and until RegisterButton runs.
        /// </summary>
        public ButtonConfig? Button { get; private set; }
        /// <summary>
        /// Config entry for the gamepad button. Null until <see cref="BindGamepadConfig"/> runs, or when the action
        /// has no gamepad binding.
        /// </summary>
        public ConfigEntry<GButton>? GamepadButton { get; private set; }

        /// <summary>Binds the keyboard shortcut as a config entry. Gamepad bindings use <see cref="BindGamepadConfig"/>.</summary>
        public void BindConfig(ConfigSection section)
        {
            if (!HasKey)
            {
                return;
            }

            // The entry key is Name plus "Key", so Name "FreezeGhost" gives "FreezeGhostKey".
            // DisplayName is used only as the shown label.
            Key = section.Client(Name + "Key", new KeyboardShortcut(DefaultKey), Description,
                tags: new ConfigurationManagerAttributes { DispName = DisplayName });
        }

        /// <summary>
        /// Binds the gamepad button as a config entry (<c>…Button</c>). No-op when <see cref="Gamepad"/> is null or the
        /// entry is already bound. The annotation is <see cref="GamepadBinding.Description"/>'s own text when
        /// supplied, otherwise the keyboard <see cref="Description"/>.
        /// </summary>
        public void BindGamepadConfig(ConfigSection section)
        {
            // The non-null check makes a second call do nothing, so the first bound entry is kept.
            if (Gamepad is not GamepadBinding binding || GamepadButton is not null)
            {
                return;
            }

            // The "Button" suffix keeps this entry separate from the same action's keyboard entry.
            GamepadButton = section.Client(Name + "Button", binding.DefaultButton,
                binding.Description ?? Description,
                tags: new ConfigurationManagerAttributes { DispName = DisplayName });
        }

        /// <summary>
        /// Registers the Jotunn button so the action appears under Settings -> Controls. Key-less actions
        /// (<see cref="HasKey"/> false) skip registration.
        /// </summary>
        public void RegisterButton()
        {
            if (!HasKey)
            {
                return;
            }

            // Expects BindConfig to have run so that ShortcutConfig carries the bound Key. With
            // the GUI flags false, the button is inactive while menus are open and does not block
            // other inputs on the same key.
            Button = new ButtonConfig
            {
                Name = Name,
                ShortcutConfig = Key,
                ActiveInGUI = false,
                ActiveInCustomGUI = false,
                BlockOtherInputs = false,
                HintToken = null
            };

            InputManager.Instance.AddButton("modauthor.QuaraVel", Button);
        }

        private static readonly Func<bool> AlwaysAvailable = () => true;
    }
}
