/*
 * Converts Jotunn gamepad enum values into ZInput button names, and then into labels for display.
 * The enum overload of GetButtonLabel maps the value to a raw name, looks up that ButtonDef and
 * takes its action path. It then asks GetPathLabel for either a rich-text sprite tag from
 * ZInput.s_gamepadSpriteMap or a plain text label. SelectForController picks the Xbox, PlayStation
 * or Switch variant from Valheim's glyph setting, and both the sprite asset name and the text
 * labels depend on it.
 */
using System.Diagnostics.CodeAnalysis;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;

namespace QuaraVel.Core.Input
{
    /// <summary>
    /// Shared mapping from Jotunn gamepad button enum values to Valheim's input system.
    /// </summary>
    public static class GamepadButtonMap
    {
        /// <summary>
        /// This label is returned for unbound buttons and for paths with no known text.
        /// </summary>
        public const string Unbound = "Unbound";

        /// <summary>
        /// GetPathText also matches this path and labels it "R Stick".
        /// </summary>
        public const string RightStickPath = "<Gamepad>/rightStick";

        /// <summary>
        /// Maps a <see cref="InputManager.GamepadButton"/> enum value to the corresponding
        /// Valheim button name used by <see cref="ZInput"/>.
        /// Returns <see langword="string.Empty"/> for <see cref="InputManager.GamepadButton.None"/>.
        /// </summary>
        public static string GetRawButtonName(InputManager.GamepadButton button)
        {
            // Every enum value without a case here, not only None, falls through to the empty
            // string.
            return button switch
            {
                InputManager.GamepadButton.DPadUp => "JoyDPadUp",
                InputManager.GamepadButton.DPadDown => "JoyDPadDown",
                InputManager.GamepadButton.DPadLeft => "JoyDPadLeft",
                InputManager.GamepadButton.DPadRight => "JoyDPadRight",
                InputManager.GamepadButton.ButtonSouth => "JoyButtonA",
                InputManager.GamepadButton.ButtonEast => "JoyButtonB",
                InputManager.GamepadButton.ButtonWest => "JoyButtonX",
                InputManager.GamepadButton.ButtonNorth => "JoyButtonY",
                InputManager.GamepadButton.LeftShoulder => "JoyLBumper",
                InputManager.GamepadButton.RightShoulder => "JoyRBumper",
                InputManager.GamepadButton.LeftTrigger => "JoyLTrigger",
                InputManager.GamepadButton.RightTrigger => "JoyRTrigger",
                InputManager.GamepadButton.SelectButton => "JoyBack",
                InputManager.GamepadButton.StartButton => "JoyStart",
                InputManager.GamepadButton.LeftStickButton => "JoyLStick",
                InputManager.GamepadButton.RightStickButton => "JoyRStick",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Returns the display label for a gamepad button.
        /// </summary>
        public static string GetButtonLabel(InputManager.GamepadButton button)
        {
            return GetButtonLabel(GetRawButtonName(button));
        }

        /// <summary>
        /// Returns the display label for a raw Valheim button name, or
        /// <see cref="Unbound"/> if the button has no binding.
        /// </summary>
        public static string GetButtonLabel(string buttonName)
        {
            // A name missing from m_buttons, or a button with zero bindings, yields Unbound.
            if (!ZInput.instance.m_buttons.TryGetValue(buttonName, out var button) ||
                button.ButtonAction.bindings.Count == 0)
            {
                return Unbound;
            }

            var path = button.GetActionPath(true);
            // A null or empty action path also yields Unbound.
            if (!string.IsNullOrEmpty(path))
            {
                return GetPathLabel(path);
            }

            return Unbound;
        }

        /// <summary>
        /// Displays the binding on the glyph family selected by Valheim's gamepad preference.
        /// </summary>
        public static string GetPathLabel(string path)
        {
            // The sprite asset name follows the glyph family, so switching controller type changes
            // which sprite set is looked up.
            var spriteAsset = SelectForController("xbox", "ps5", "switch2");
            // Both the path-key lookup and the per-asset lookup must succeed to produce a sprite
            // tag; otherwise the plain text label is used.
            return ZInput.s_gamepadSpriteMap.TryGetValue(ZInput.instance.MapKeyFromPath(path), out var spriteMap) &&
                   spriteMap.TryGetValue(spriteAsset, out var spriteName)
                ? $"<sprite=\"{spriteAsset}\" name=\"{spriteName}\">"
                : GetPathText(path);
        }

        [SuppressMessage("Major Code Smell", "S3358:Ternary operators should not be nested",
            Justification = "Avoid false positive for nested ternary expressions.")]
        private static string GetPathText(string path)
        {
            // Face buttons are keyed by position, so their labels differ per family. For example,
            // buttonSouth is A on Xbox, Cross on PlayStation and B on Switch. Any unlisted path
            // gives Unbound.
            return path switch
            {
                "<Gamepad>/buttonSouth" => SelectForController("A", "Cross", "B"),
                "<Gamepad>/buttonEast" => SelectForController("B", "Circle", "A"),
                "<Gamepad>/buttonWest" => SelectForController("X", "Square", "Y"),
                "<Gamepad>/buttonNorth" => SelectForController("Y", "Triangle", "X"),
                "<Gamepad>/leftShoulder" => SelectForController("LB", "L1", "L"),
                "<Gamepad>/rightShoulder" => SelectForController("RB", "R1", "R"),
                "<Gamepad>/leftTrigger" => SelectForController("LT", "L2", "ZL"),
                "<Gamepad>/rightTrigger" => SelectForController("RT", "R2", "ZR"),
                "<Gamepad>/leftStickPress" => SelectForController("LS", "L3", "LS"),
                "<Gamepad>/rightStickPress" => SelectForController("RS", "R3", "RS"),
                RightStickPath => "R Stick",
                "<Gamepad>/dpad/up" => "DPad Up",
                "<Gamepad>/dpad/down" => "DPad Down",
                "<Gamepad>/dpad/left" => "DPad Left",
                "<Gamepad>/dpad/right" => "DPad Right",
                "<Gamepad>/select" => "Select",
                "<Gamepad>/start" => "Start",
                "<DualShockGamepad>/touchpadButton" => "Touchpad",
                _ => Unbound,
            };
        }

        [SuppressMessage("Major Code Smell", "S3358:Ternary operators should not be nested",
            Justification = "Nested ternary expressions are used for text processing, which is more readable with ternary operators.")]
        private static string SelectForController(string xboxValue, string playStationValue, string switchValue)
        {
            // In Automatic mode the connected gamepad type decides; otherwise the chosen glyph
            // setting does. Any value other than PlayStation or Switch falls back to the Xbox
            // label.
            return ZInput.CurrentGlyph == Valheim.SettingsGui.GamepadGlyphs.Automatic
                ? ZInput.ConnectedGamepadTypeGlyphs() switch
                {
                    Valheim.SettingsGui.GamepadGlyphs.PlayStation => playStationValue,
                    Valheim.SettingsGui.GamepadGlyphs.Switch => switchValue,
                    _ => xboxValue,
                }
                : ZInput.CurrentGlyph switch
                {
                    Valheim.SettingsGui.GamepadGlyphs.PlayStation => playStationValue,
                    Valheim.SettingsGui.GamepadGlyphs.Switch => switchValue,
                    _ => xboxValue,
                };
        }
    }
}
