/*
 * Reads raw game input for the build camera and decides when input should be ignored. Movement and
 * look combine keyboard/mouse with gamepad sticks, and gamepad input only counts while the chord
 * layer reports build input active.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.Input;
using QuaraVel.Core.UI;
using UnityEngine;

namespace QuaraVel.Utilities;

public static class InputUtils {
    /// <summary>
    ///     Native MouseLook uses PlayerController.m_mouseSens. Build camera look uses a separate boosted
    ///     multiplier for faster default orbit/pan.
    /// </summary>
    private const float BuildCameraMouseLookScale = 1.5f;

    /// <summary>
    ///     Gamepad look rotation at full stick deflection, scaled by m_gamepadSens.
    /// </summary>
    private const float GamepadLookDegreesPerSecond = 110f;

    /// <summary>
    /// True when chat, console, text input, menus, inventory, store, piece selection, radial, map
    /// text entry, the build search field or the barber UI holds focus.
    /// </summary>
    public static bool IsTextInputOrMenuOpen() {
        if (Chat.instance && Chat.instance.HasFocus()) return true;
        if (Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() ||
            InventoryGui.IsVisible() || StoreGui.IsVisible())
            return true;
        if (Hud.IsPieceSelectionVisible() || Hud.InRadial()) return true;
        if (Minimap.InTextInput()) return true;
        if (Hud.instance && Hud.instance.m_buildUi && Hud.instance.m_buildUi.SearchFieldFocused)
            return true;
        return PlayerCustomizaton.IsBarberGuiVisible();
    }

    /// <summary>
    /// Keyboard axes are summed in camera space and normalized, so Forward plus Right gives a unit
    /// diagonal rather than length of about 1.41.
    /// </summary>
    public static Vector3 GetBuildCameraMoveDirection(Transform cameraTransform) {
        var gamepad = GamepadChordLayer.IsBuildInputActive;
        var moveInput = Vector3.zero;
        if (ZInput.GetButton("Forward")) moveInput += cameraTransform.forward;
        if (ZInput.GetButton("Backward")) moveInput -= cameraTransform.forward;
        if (ZInput.GetButton("Right")) moveInput += cameraTransform.right;
        if (ZInput.GetButton("Left")) moveInput -= cameraTransform.right;
        if (ZInput.GetButton("Jump")) moveInput += Vector3.up;
        if (ZInput.GetButton("Crouch")) moveInput += Vector3.down;
        if (gamepad) {
            if (ZInput.GetButton("JoyJump")) moveInput += Vector3.up;
            // Gamepad crouch counts only once held longer than the chord layer's tap threshold.
            if (ZInput.GetButtonPressedTimer("JoyCrouch") > GamepadChordLayer.TapThreshold)
                moveInput += Vector3.down;
        }

        moveInput.Normalize();
        // The stick is added after normalizing so partial deflection keeps its analog strength;
        // ClampMagnitude then caps the combined vector at length 1.
        if (gamepad) {
            var joyMove = ZInput.GetJoyLeftStick();
            moveInput += cameraTransform.right * joyMove.x + cameraTransform.forward * joyMove.y;
        }

        return Vector3.ClampMagnitude(moveInput, 1f);
    }

    /// <summary>
    /// Mouse look scales by config sensitivity, native mouse sensitivity and 1.5; with both
    /// sensitivities at 1 a 10-pixel delta yields 15.
    /// </summary>
    public static Vector2 GetBuildCameraLookDelta(float deltaTime) {
        var scale = ModConfig.Build.BuildCameraLookSensitivity.Value *
                    PlayerController.m_mouseSens * BuildCameraMouseLookScale;
        var look = ZInput.GetMouseDelta() * scale;
        if (PlayerController.m_invertMouse) look.y = -look.y;

        // While JoyRotate is held the right stick is left out of camera look.
        if (!GamepadChordLayer.IsBuildInputActive || ZInput.GetButton("JoyRotate")) return look;

        // Stick look is rate based: full deflection with sensitivity 1 at 0.02 s per frame turns
        // 110 times 0.02, which is 2.2 degrees.
        var joyLook = ZInput.GetJoyRightStick() *
                      (GamepadLookDegreesPerSecond * deltaTime * PlayerController.m_gamepadSens);
        if (PlayerController.m_invertCameraX) joyLook.x = -joyLook.x;
        if (PlayerController.m_invertCameraY) joyLook.y = -joyLook.y;
        return look + joyLook;
    }

    /// <summary>
    /// The gamepad run button counts only while gamepad build input is active.
    /// </summary>
    public static bool IsBuildCameraSprintHeld() {
        return ZInput.GetButton("Run") ||
               (GamepadChordLayer.IsBuildInputActive && ZInput.GetButton("JoyRun"));
    }

}
