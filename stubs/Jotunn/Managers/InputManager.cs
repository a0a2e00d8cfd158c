// Stand-in for Jotunn's InputManager: keeps custom buttons and hands them to the game's ZInput.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Jotunn.Configs;

namespace Jotunn.Managers
{
    public class InputManager
    {
        private static InputManager _instance;
        private static readonly ManualLogSource Log = new ManualLogSource("Jotunn");

        public enum GamepadButton
        {
            None,
            DPadLeft,
            DPadRight,
            DPadUp,
            DPadDown,
            ButtonNorth,
            ButtonSouth,
            ButtonWest,
            ButtonEast,
            LeftShoulder,
            RightShoulder,
            LeftTrigger,
            RightTrigger,
            StartButton,
            SelectButton,
            LeftStickButton,
            RightStickButton
        }

        public static InputManager Instance => _instance ??= new InputManager();

        /// <summary>Every added button by Name. ZInput's start-up adds each of these too.</summary>
        public Dictionary<string, ButtonConfig> Buttons { get; } = new Dictionary<string, ButtonConfig>();

        /// <summary>
        /// Keeps the button and registers it with ZInput when ZInput exists. A button without a name or
        /// shortcut entry, or with a name already taken, is refused with a warning.
        /// </summary>
        public void AddButton(string modGuid, ButtonConfig buttonConfig)
        {
            if (buttonConfig == null)
            {
                throw new ArgumentNullException(nameof(buttonConfig));
            }

            if (string.IsNullOrEmpty(buttonConfig.Name) || buttonConfig.ShortcutConfig == null)
            {
                Log.LogWarning("Button of " + modGuid + " needs a Name and a ShortcutConfig; not added.");
                return;
            }

            if (Buttons.ContainsKey(buttonConfig.Name))
            {
                Log.LogWarning("Button " + buttonConfig.Name + " already added; not added again.");
                return;
            }

            Buttons.Add(buttonConfig.Name, buttonConfig);

            if (ZInput.instance != null)
            {
                ZInput.instance.AddButton(buttonConfig.Name, buttonConfig.ShortcutConfig);
            }
        }
    }
}
