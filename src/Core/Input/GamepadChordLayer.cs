/*
 * Implements a hold-to-layer gamepad chord: a configured layer button, held in placement mode,
 * turns the mod's other buttons into a second layer. OnInputUpdated must run once per input
 * update. It refreshes the radial menu state, updates IsHeld and WasTapped, and then resets
 * conflicting base-game buttons. While the layer is held, every other gamepad ButtonDef that
 * shares an action path with one of the mod's own buttons is reset. That list is rebuilt only when
 * a button setting changes or the layer's ButtonDef changes. While the radial menu is open, a
 * fixed set of snap, rotate and remove buttons is reset as well.
 */
using System.Collections.Generic;
using QuaraVel.Configuration;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Input
{
    /// <summary>
    /// Handles the hold-to-layer chord pattern for gamepad controls.
    /// </summary>
    public static class GamepadChordLayer
    {
        /// <summary>
        /// A press at 10.0 released at 10.2 with no chord counts as a tap; a release at 10.4 does
        /// not.
        /// </summary>
        public const float TapThreshold = 0.33f;

        private static readonly string[] RadialSuppressedButtons =
        [
            "JoyNextSnap",
            "JoyPrevSnap",
            "JoyRemove",
            "JoyRotate",
            "JoyRotateRight"
        ];

        /// <summary>
        /// This list is filled by RefreshSuppressedButtons and reset each update while the layer is
        /// held.
        /// </summary>
        private static readonly List<ZInput.ButtonDef> SuppressedButtons = new(48);
        /// <summary>
        /// This scratch set and the path set below are cleared and refilled on every rebuild, and
        /// are not read afterwards.
        /// </summary>
        private static readonly HashSet<string> OwnButtonNames = new(System.StringComparer.Ordinal);
        private static readonly HashSet<string> OwnButtonPaths = new(System.StringComparer.Ordinal);

        /// <summary>
        /// This is the layer ButtonDef the list was built for; a different instance forces a
        /// rebuild.
        /// </summary>
        private static ZInput.ButtonDef _suppressionAnchor;
        /// <summary>
        /// It starts dirty, so the first held update builds the list.
        /// </summary>
        private static bool _suppressionDirty = true;
        /// <summary>
        /// Once any other own button is held during a hold, this stays true until the next press,
        /// which prevents a tap.
        /// </summary>
        private static bool _chordUsed;
        private static float _pressTime;

        public static bool IsHeld { get; private set; }

        public static bool WasTapped { get; private set; }

        public static bool IsGamepadActive =>
            ModConfig.General.EnableMod.Value &&
            ModConfig.Input.EnableGamepadControls.Value &&
            ZInput.IsGamepadActive();

        public static bool IsBuildInputActive =>
            IsGamepadActive && !Minimap.IsOpen();

        public static void Initialize()
        {
            // Unsubscribing first through Cleanup keeps repeated Initialize calls from attaching
            // the handler twice.
            Cleanup();
            var buttons = ModConfig.Input.AllButtons;
            for (var i = 0; i < buttons.Count; i++)
            {
                buttons[i].SettingChanged += OnButtonSettingChanged;
            }
        }

        public static void Cleanup()
        {
            var buttons = ModConfig.Input.AllButtons;
            for (var i = 0; i < buttons.Count; i++)
            {
                buttons[i].SettingChanged -= OnButtonSettingChanged;
            }

            IsHeld = false;
            WasTapped = false;
            _suppressionAnchor = null;
            // The dirty flag is set so the next hold rebuilds the list from the current bindings.
            _suppressionDirty = true;
            SuppressedButtons.Clear();
        }

        public static void OnInputUpdated()
        {
            // The radial state is refreshed before SuppressBaseButtons reads IsOpen, and the layer
            // state is updated before it reads IsHeld.
            UI.Radial.BuildRadialMenu.RefreshOpenState();
            UpdateLayerState();
            SuppressBaseButtons();
        }

        public static void SuppressBaseButtons()
        {
            if (IsHeld)
            {
                for (var i = 0; i < SuppressedButtons.Count; i++)
                {
                    SuppressedButtons[i].ResetState();
                }
            }

            if (UI.Radial.BuildRadialMenu.IsOpen)
            {
                for (var i = 0; i < RadialSuppressedButtons.Length; i++)
                {
                    ZInput.ResetButtonStatus(RadialSuppressedButtons[i]);
                }
            }
        }

        public static bool IsLayerButtonPressed()
        {
            // GetButtonDown is true only on the press frame, not while the button stays down.
            return ZInput.GetButtonDown(GamepadButtonMap.GetRawButtonName(ModConfig.Input.LayerButton.Value));
        }

        public static bool IsChordHeld(BuildAction action)
        {
            // A chord needs the layer held, the action to have a gamepad button, and that button
            // to be down now.
            return IsHeld &&
                   action.GamepadButton != null &&
                   ZInput.GetButton(GamepadButtonMap.GetRawButtonName(action.GamepadButton.Value));
        }

        private static void UpdateLayerState()
        {
            // WasTapped is true only for the single update in which the release is detected.
            WasTapped = false;

            // Leaving a valid context drops the hold without ever reporting a tap.
            if (!IsLayerContextValid())
            {
                IsHeld = false;
                return;
            }

            var layerButtonName = GamepadButtonMap.GetRawButtonName(ModConfig.Input.LayerButton.Value);
            if (!IsHeld)
            {
                // A hold starts only on a press edge, so a button already down when the context
                // becomes valid does not start one.
                if (!ZInput.GetButtonDown(layerButtonName))
                {
                    return;
                }

                IsHeld = true;
                _chordUsed = false;
                _pressTime = Time.time;
            }
            else if (!ZInput.GetButton(layerButtonName))
            {
                IsHeld = false;
                WasTapped = !_chordUsed && Time.time - _pressTime < TapThreshold;
                return;
            }

            // This runs on the press frame and on every held frame, and returns early unless a
            // rebuild is needed.
            RefreshSuppressedButtons(layerButtonName);

            if (!_chordUsed)
            {
                _chordUsed = IsAnyChordButtonHeld();
            }
        }

        private static bool IsLayerContextValid()
        {
            if (!ModConfig.General.EnableMod.Value ||
                !ModConfig.Input.EnableGamepadControls.Value ||
                Minimap.IsOpen())
            {
                return false;
            }

            var player = Player.m_localPlayer;
            return player && player.InPlaceMode() && !InputUtils.IsTextInputOrMenuOpen();
        }

        private static bool IsAnyChordButtonHeld()
        {
            var ownButtons = ModConfig.Input.AllButtons;
            for (var i = 0; i < ownButtons.Count; i++)
            {
                var button = ownButtons[i];
                // ReferenceEquals skips the layer button's own config entry, so holding the layer
                // alone never counts as a chord.
                if (!ReferenceEquals(button, ModConfig.Input.LayerButton) &&
                    ZInput.GetButton(GamepadButtonMap.GetRawButtonName(button.Value)))
                {
                    return true;
                }
            }

            return false;
        }

        private static void RefreshSuppressedButtons(string layerButtonName)
        {
            var buttons = ZInput.instance.m_buttons;
            buttons.TryGetValue(layerButtonName, out var layerButton);

            if (!_suppressionDirty && ReferenceEquals(layerButton, _suppressionAnchor))
            {
                return;
            }

            _suppressionAnchor = layerButton;
            _suppressionDirty = false;
            SuppressedButtons.Clear();

            OwnButtonNames.Clear();
            OwnButtonPaths.Clear();
            var ownButtons = ModConfig.Input.AllButtons;
            for (var i = 0; i < ownButtons.Count; i++)
            {
                var ownKeyName = GamepadButtonMap.GetRawButtonName(ownButtons[i].Value);
                // Only own buttons that resolve to a ButtonDef with bindings contribute a name and
                // a path.
                if (buttons.TryGetValue(ownKeyName, out var ownButton) &&
                    ownButton.ButtonAction.bindings.Count > 0)
                {
                    OwnButtonNames.Add(ownKeyName);
                    OwnButtonPaths.Add(ownButton.GetActionPath(true));
                }
            }

            // If an own button is bound to <Gamepad>/buttonSouth, every other bound gamepad
            // ButtonDef on that same path is added to the list.
            foreach (var buttonDef in buttons.Values)
            {
                if (buttonDef.Source != ZInput.InputSource.Gamepad ||
                    buttonDef.ButtonAction.bindings.Count <= 0 ||
                    OwnButtonNames.Contains(buttonDef.Name) ||
                    !OwnButtonPaths.Contains(buttonDef.GetActionPath(true)))
                {
                    continue;
                }

                SuppressedButtons.Add(buttonDef);
            }
        }

        private static void OnButtonSettingChanged(object sender, System.EventArgs eventArgs)
        {
            // This only marks the list stale; the rebuild waits for the next update while the
            // layer is held.
            _suppressionDirty = true;
        }
    }
}
