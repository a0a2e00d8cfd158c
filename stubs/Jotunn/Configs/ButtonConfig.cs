// Stand-in for Jotunn's ButtonConfig: the description of one custom input button.
using BepInEx.Configuration;

namespace Jotunn.Configs
{
    public class ButtonConfig
    {
        /// <summary>Button name, the key it is kept and looked up by.</summary>
        public string Name { get; set; }

        /// <summary>The config entry holding the button's keyboard shortcut.</summary>
        public ConfigEntry<KeyboardShortcut> ShortcutConfig { get; set; }

        public bool ActiveInGUI { get; set; }
        public bool ActiveInCustomGUI { get; set; }
        public bool BlockOtherInputs { get; set; }
        public string HintToken { get; set; }
    }
}
