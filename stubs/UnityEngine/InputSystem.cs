// Stand-in for Unity's Input System (UnityEngine.InputSystem): an InputAction holding its bindings (control paths
// such as "<Keyboard>/w" or "<Gamepad>/buttonSouth"); the game's input stand-in fills and reads them.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value = 0,
        Button = 1,
        PassThrough = 2
    }

    public struct InputBinding
    {
        public InputBinding(string path, string action = null, string groups = null, string processors = null,
            string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            overridePath = null;
        }

        public string path { get; set; }

        public string overridePath { get; set; }

        /// <summary>The override path when one is set, else the path.</summary>
        public string effectivePath => overridePath ?? path;

        public string action { get; set; }

        public string groups { get; set; }

        public string processors { get; set; }

        public string interactions { get; set; }

        public string name { get; set; }

        public override string ToString() => (action != null ? action + ":" : "") + effectivePath;
    }

    public sealed class InputAction
    {
        private IReadOnlyList<InputBinding> m_bindings = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.expectedControlType = expectedControlType;
            if (binding != null)
            {
                m_bindings = new List<InputBinding> { new InputBinding(binding, name) };
            }
        }

        public string name { get; }

        public string expectedControlType { get; set; }

        /// <summary>The action's bindings; settable here (not in Unity) for the game's input stand-in.</summary>
        public IReadOnlyList<InputBinding> bindings
        {
            get => m_bindings;
            set => m_bindings = value ?? new List<InputBinding>();
        }

        public override string ToString() => name ?? "<Unnamed>";
    }

    public static class InputActionSetupExtensions
    {
        /// <summary>Appends a binding with the given control path to the action.</summary>
        public static void AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            var bindings = new List<InputBinding>(action.bindings)
            {
                new InputBinding(path, action.name, groups, processors, interactions)
            };
            action.bindings = bindings;
        }
    }
}
