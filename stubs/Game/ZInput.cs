// Stand-in for the game's ZInput: the named button table (keyboard, mouse and gamepad buttons, plus
// every button a mod adds with a keyboard shortcut), per-frame button state with down/up edges and
// hold timers, mouse and stick axes, which device was used last, and the gamepad glyph settings.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;
using Valheim.SettingsGui;

/// <summary>Gamepad button layout the player chose.</summary>
public enum InputLayout
{
    Default,
    Alternative1,
    Alternative2
}

public class ZInput
{
    public enum InputSource
    {
        Keyboard,
        Mouse,
        Gamepad
    }

    /// <summary>One named button: where it comes from, its binding paths and its state this frame.</summary>
    public class ButtonDef
    {
        private readonly Func<bool> m_rawHeld;
        private readonly Func<List<string>> m_pathSource;
        private List<string> m_paths = new List<string>();
        private bool m_blocked;
        private float m_downTime = float.NegativeInfinity;

        internal ButtonDef(string name, InputSource source, Func<bool> rawHeld, Func<List<string>> pathSource)
        {
            Name = name;
            Source = source;
            m_rawHeld = rawHeld;
            m_pathSource = pathSource;
            ButtonAction = new InputAction(name);
            RefreshBindings();
        }

        public string Name { get; }
        public InputSource Source { get; private set; }
        public InputAction ButtonAction { get; private set; }

        public bool Pressed { get; private set; }
        public bool PressedDown { get; private set; }
        public bool PressedUp { get; private set; }

        /// <summary>Seconds the button has been held (0 when up).</summary>
        public float PressedTimer => Pressed ? Time.time - m_downTime : 0f;

        /// <summary>Seconds since the button last went down.</summary>
        public float LastPressedTimer => float.IsNegativeInfinity(m_downTime) ? float.MaxValue : Time.time - m_downTime;

        /// <summary>The binding path of the first binding (the same whether effective or not: there are no overrides).</summary>
        public string GetActionPath(bool effective) => m_paths.Count > 0 ? m_paths[0] : "";

        /// <summary>Reads as up (no edges) until the button has been released and pressed again.</summary>
        public void ResetState()
        {
            m_blocked = true;
            Pressed = false;
            PressedDown = false;
            PressedUp = false;
        }

        internal void Update()
        {
            RefreshBindings();
            bool raw = m_rawHeld();
            if (m_blocked)
            {
                if (raw)
                {
                    Pressed = false;
                    PressedDown = false;
                    PressedUp = false;
                    return;
                }

                m_blocked = false;
            }

            PressedDown = raw && !Pressed;
            PressedUp = !raw && Pressed;
            if (PressedDown)
            {
                m_downTime = Time.time;
            }

            Pressed = raw;
        }

        /// <summary>Releases a block without making edges (the fixed pass).</summary>
        internal void UpdateFixed()
        {
            if (m_blocked && !m_rawHeld())
            {
                m_blocked = false;
            }
        }

        private void RefreshBindings()
        {
            List<string> paths = m_pathSource();
            if (SamePaths(paths, m_paths))
            {
                return;
            }

            m_paths = paths;
            ButtonAction = new InputAction(Name);
            foreach (string path in paths)
            {
                ButtonAction.AddBinding(path);
            }

            if (paths.Count > 0)
            {
                Source = SourceOfPath(paths[0]);
            }
        }

        private static bool SamePaths(List<string> a, List<string> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static InputSource SourceOfPath(string path)
        {
            if (path.StartsWith("<Gamepad>", StringComparison.Ordinal))
            {
                return InputSource.Gamepad;
            }

            return path.StartsWith("<Mouse>", StringComparison.Ordinal) ? InputSource.Mouse : InputSource.Keyboard;
        }
    }

    /// <summary>Physical gamepad buttons (the host's pad tokens) and their control paths.</summary>
    public static readonly IReadOnlyDictionary<string, string> GamepadButtonPaths = new Dictionary<string, string>
    {
        ["JoyButtonA"] = "<Gamepad>/buttonSouth",
        ["JoyButtonB"] = "<Gamepad>/buttonEast",
        ["JoyButtonX"] = "<Gamepad>/buttonWest",
        ["JoyButtonY"] = "<Gamepad>/buttonNorth",
        ["JoyLBumper"] = "<Gamepad>/leftShoulder",
        ["JoyRBumper"] = "<Gamepad>/rightShoulder",
        ["JoyLTrigger"] = "<Gamepad>/leftTrigger",
        ["JoyRTrigger"] = "<Gamepad>/rightTrigger",
        ["JoyLStick"] = "<Gamepad>/leftStickPress",
        ["JoyRStick"] = "<Gamepad>/rightStickPress",
        ["JoyDPadUp"] = "<Gamepad>/dpad/up",
        ["JoyDPadDown"] = "<Gamepad>/dpad/down",
        ["JoyDPadLeft"] = "<Gamepad>/dpad/left",
        ["JoyDPadRight"] = "<Gamepad>/dpad/right",
        ["JoyStart"] = "<Gamepad>/start",
        ["JoyBack"] = "<Gamepad>/select"
    };

    /// <summary>Gameplay pad buttons and the physical pad button each is bound to.</summary>
    public static readonly IReadOnlyDictionary<string, string> GamepadActionButtons = new Dictionary<string, string>
    {
        ["JoyJump"] = "JoyButtonA",
        ["JoyUse"] = "JoyButtonX",
        ["JoyCrouch"] = "JoyRStick",
        ["JoyRun"] = "JoyLStick",
        ["JoyPlace"] = "JoyRTrigger",
        ["JoyRemove"] = "JoyLTrigger",
        ["JoyRotate"] = "JoyLBumper",
        ["JoyRotateRight"] = "JoyRBumper",
        ["JoyAltKeys"] = "JoyLBumper",
        ["JoyAltPlace"] = "JoyDPadUp",
        ["JoyNextSnap"] = "JoyDPadRight",
        ["JoyPrevSnap"] = "JoyDPadLeft",
        ["JoyMenu"] = "JoyStart"
    };

    /// <summary>The game's own keyboard and mouse buttons and their default keys.</summary>
    public static readonly IReadOnlyDictionary<string, KeyCode> DefaultKeyButtons = new Dictionary<string, KeyCode>
    {
        ["Forward"] = KeyCode.W,
        ["Backward"] = KeyCode.S,
        ["Left"] = KeyCode.A,
        ["Right"] = KeyCode.D,
        ["Jump"] = KeyCode.Space,
        ["Crouch"] = KeyCode.LeftControl,
        ["Run"] = KeyCode.LeftShift,
        ["AltPlace"] = KeyCode.LeftShift,
        ["Attack"] = KeyCode.Mouse0,
        ["Place"] = KeyCode.Mouse0,
        ["Remove"] = KeyCode.Mouse1,
        ["Copy"] = KeyCode.Mouse2,
        ["Use"] = KeyCode.E,
        ["Inventory"] = KeyCode.Tab
    };

    public static ZInput instance;

    /// <summary>Sprite names by mapped path key, then by sprite asset name (filled by the host if it wants glyphs).</summary>
    public static Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap = new Dictionary<string, Dictionary<string, string>>();

    public static event Action OnInputLayoutChanged;

    private static InputLayout s_inputLayout = InputLayout.Default;
    private static readonly HashSet<string> s_padHeld = new HashSet<string>(StringComparer.Ordinal);
    private static Vector2 s_leftStick;
    private static Vector2 s_rightStick;
    private static bool s_gamepadActive;

    public Dictionary<string, ButtonDef> m_buttons = new Dictionary<string, ButtonDef>(StringComparer.Ordinal);

    private Vector2 m_mouseDelta;
    private float m_scroll;

    public static InputLayout InputLayout => s_inputLayout;

    /// <summary>Glyph family chosen in the settings (Automatic follows the connected pad).</summary>
    public static GamepadGlyphs CurrentGlyph { get; set; } = GamepadGlyphs.Automatic;

    /// <summary>Glyph family of the connected pad.</summary>
    public static GamepadGlyphs ConnectedGamepadType { get; set; } = GamepadGlyphs.Xbox;

    public static GamepadGlyphs ConnectedGamepadTypeGlyphs() => ConnectedGamepadType;

    /// <summary>
    /// Creates the instance with the game's buttons, then adds every button Jotunn's InputManager
    /// already holds. No device has been used yet: the keyboard counts as the current one.
    /// </summary>
    public static ZInput Initialize()
    {
        instance = new ZInput();
        s_gamepadActive = false;
        instance.AddDefaultButtons();
        foreach (var config in Jotunn.Managers.InputManager.Instance.Buttons.Values)
        {
            if (config?.ShortcutConfig != null)
            {
                instance.AddButton(config.Name, config.ShortcutConfig);
            }
        }

        return instance;
    }

    public static void SetInputLayout(InputLayout layout)
    {
        if (s_inputLayout == layout)
        {
            return;
        }

        s_inputLayout = layout;
        OnInputLayoutChanged?.Invoke();
    }

    /// <summary>
    /// The pad state for this frame: the physical pad buttons held (JoyButtonA, JoyDPadUp, ...) and
    /// the sticks. Call after Input.SetFrameInput and before InternalUpdate.
    /// </summary>
    public static void SetGamepadFrame(IEnumerable<string> heldPadButtons, Vector2 leftStick, Vector2 rightStick)
    {
        s_padHeld.Clear();
        if (heldPadButtons != null)
        {
            foreach (string button in heldPadButtons)
            {
                s_padHeld.Add(button);
            }
        }

        s_leftStick = leftStick;
        s_rightStick = rightStick;
    }

    /// <summary>Adds (or replaces) a keyboard button whose keys are read live from the shortcut entry.</summary>
    public void AddButton(string name, ConfigEntry<KeyboardShortcut> shortcut)
    {
        if (string.IsNullOrEmpty(name) || shortcut == null)
        {
            return;
        }

        m_buttons[name] = new ButtonDef(name, InputSource.Keyboard,
            () => IsShortcutHeld(shortcut.Value),
            () => PathsOfShortcut(shortcut.Value));
    }

    /// <summary>Adds (or replaces) a button bound to one key.</summary>
    public void AddButton(string name, KeyCode key)
    {
        var paths = new List<string> { PathOfKey(key) };
        m_buttons[name] = new ButtonDef(name, IsMouseKey(key) ? InputSource.Mouse : InputSource.Keyboard,
            () => Input.GetKey(key), () => paths);
    }

    /// <summary>Adds (or replaces) a button bound to a physical pad button (JoyButtonA, ...).</summary>
    public void AddGamepadButton(string name, string padButton)
    {
        var paths = new List<string>();
        if (GamepadButtonPaths.TryGetValue(padButton, out string path))
        {
            paths.Add(path);
        }

        m_buttons[name] = new ButtonDef(name, InputSource.Gamepad, () => s_padHeld.Contains(padButton), () => paths);
    }

    /// <summary>The per-frame pass: advances every button's state and the mouse, and tracks the last device used.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InternalUpdate()
    {
        m_mouseDelta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        m_scroll = Input.mouseScrollDelta.y;
        foreach (var button in m_buttons.Values)
        {
            button.Update();
        }

        if (s_padHeld.Count > 0 || s_leftStick.sqrMagnitude > 0.01f || s_rightStick.sqrMagnitude > 0.01f)
        {
            s_gamepadActive = true;
        }
        else if (AnyKeyboardOrMouseInput())
        {
            s_gamepadActive = false;
        }
    }

    /// <summary>The fixed-step pass: lets blocked buttons go once released; makes no edges.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InternalUpdateFixed()
    {
        foreach (var button in m_buttons.Values)
        {
            button.UpdateFixed();
        }
    }

    public static bool GetButton(string name) => TryGet(name, out var b) && b.Pressed;

    public static bool GetButtonDown(string name) => TryGet(name, out var b) && b.PressedDown;

    public static bool GetButtonUp(string name) => TryGet(name, out var b) && b.PressedUp;

    public static float GetButtonPressedTimer(string name) => TryGet(name, out var b) ? b.PressedTimer : 0f;

    public static float GetButtonLastPressedTimer(string name) => TryGet(name, out var b) ? b.LastPressedTimer : float.MaxValue;

    public static void ResetButtonStatus(string name)
    {
        if (TryGet(name, out var b))
        {
            b.ResetState();
        }
    }

    public static Vector2 GetMouseDelta() => instance != null ? instance.m_mouseDelta : Vector2.zero;

    public static float GetMouseScrollWheel() => instance != null ? instance.m_scroll : 0f;

    public static Vector2 GetJoyLeftStick() => s_leftStick;

    public static Vector2 GetJoyRightStick() => s_rightStick;

    public static float GetJoyRightStickX() => s_rightStick.x;

    public static bool IsGamepadActive() => s_gamepadActive;

    /// <summary>The key of a control path in s_gamepadSpriteMap: the path without its device ("buttonSouth", "dpad/up").</summary>
    public string MapKeyFromPath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return "";
        }

        int close = path.IndexOf(">/", StringComparison.Ordinal);
        return close >= 0 ? path.Substring(close + 2) : path;
    }

    /// <summary>"" for plain keys (callers then show the key's name); a $token for mouse buttons.</summary>
    public static string KeyCodeToDisplayName(KeyCode keyCode)
    {
        switch (keyCode)
        {
            case KeyCode.Mouse0:
                return "$button_lmb";
            case KeyCode.Mouse1:
                return "$button_rmb";
            case KeyCode.Mouse2:
                return "$button_mmb";
            case KeyCode.Mouse3:
                return "Mouse 4";
            case KeyCode.Mouse4:
                return "Mouse 5";
            case KeyCode.Mouse5:
                return "Mouse 6";
            case KeyCode.Mouse6:
                return "Mouse 7";
            default:
                return "";
        }
    }

    private static bool TryGet(string name, out ButtonDef button)
    {
        button = null;
        return instance != null && name != null && instance.m_buttons.TryGetValue(name, out button);
    }

    private void AddDefaultButtons()
    {
        foreach (var pair in DefaultKeyButtons)
        {
            AddButton(pair.Key, pair.Value);
        }

        foreach (var pad in GamepadButtonPaths.Keys)
        {
            AddGamepadButton(pad, pad);
        }

        foreach (var pair in GamepadActionButtons)
        {
            AddGamepadButton(pair.Key, pair.Value);
        }
    }

    private static bool IsShortcutHeld(KeyboardShortcut shortcut)
    {
        if (shortcut.MainKey == KeyCode.None || !Input.GetKey(shortcut.MainKey))
        {
            return false;
        }

        foreach (KeyCode modifier in shortcut.Modifiers)
        {
            if (modifier != KeyCode.None && !Input.GetKey(modifier))
            {
                return false;
            }
        }

        return true;
    }

    private static List<string> PathsOfShortcut(KeyboardShortcut shortcut)
    {
        var paths = new List<string>();
        if (shortcut.MainKey == KeyCode.None)
        {
            return paths;
        }

        paths.Add(PathOfKey(shortcut.MainKey));
        foreach (KeyCode modifier in shortcut.Modifiers)
        {
            if (modifier != KeyCode.None)
            {
                paths.Add(PathOfKey(modifier));
            }
        }

        return paths;
    }

    private static bool IsMouseKey(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;

    /// <summary>Input System style control path of a key ("&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/leftButton").</summary>
    public static string PathOfKey(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Mouse0:
                return "<Mouse>/leftButton";
            case KeyCode.Mouse1:
                return "<Mouse>/rightButton";
            case KeyCode.Mouse2:
                return "<Mouse>/middleButton";
            case KeyCode.Mouse3:
                return "<Mouse>/backButton";
            case KeyCode.Mouse4:
                return "<Mouse>/forwardButton";
        }

        string name = key.ToString();
        return "<Keyboard>/" + char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    private static bool AnyKeyboardOrMouseInput()
    {
        return Input.anyKey ||
               (instance != null && (instance.m_mouseDelta.sqrMagnitude > 0f || instance.m_scroll != 0f));
    }
}
