/*
 * Declares every build control as a static BuildAction with its config name, display text, default
 * keyboard key, optional gamepad binding, press handler and availability check, and gathers them
 * into one list through Add in declaration order. That list order is used to bind config, register
 * buttons and, in the input router, decide which action fires first when several are pressed in
 * one frame. Availability checks are lambdas, so each call reads current config and build state.
 * Actions declared without a press handler still go through binding and button registration but
 * never fire through the router's press path.
 */
using System;
using System.Collections.Generic;
using QuaraVel.Configuration;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.Sampling;
using QuaraVel.Core.State;
using QuaraVel.Core.Translation;
using Jotunn.Managers;
using UnityEngine;

namespace QuaraVel.Core.Input
{
  /// <summary>
  /// Static field initializers run top to bottom, so declaration order here is both the
  /// registration order and a requirement: Actions must be initialized before the first Add call,
  /// and GamepadSettingOrder must come after the actions it lists or its slots would be null.
  /// </summary>
  public static class BuildActions
  {
    /// <summary>
    /// The capacity of 40 is only a starting size, and the list grows if more actions are declared.
    /// The router keeps per-action state indexed the same way as this list.
    /// </summary>
    private static readonly List<BuildAction> Actions = new List<BuildAction>(40);

    /// <summary>
    /// Shared by most actions below, so their bindings do nothing unless Precision Mode is on.
    /// </summary>
    private static readonly Func<bool> IsPrecisionActive =
      () => BuildStateManager.IsPrecisionModeActive;
    /// <summary>
    /// Precision Mode can be toggled only when it is enabled in config and no in-place piece edit
    /// is running, so the mode cannot change while a placed piece is being moved.
    /// </summary>
    private static readonly Func<bool> CanTogglePrecision =
      () => ModConfig.General.EnablePrecision.Value &&
      BuildStateManager.EditState != PlacementEditState.InPlaceEdit;
    private static readonly Func<bool> IsBuildCameraEnabled =
      () => ModConfig.General.EnableBuildCamera.Value;
    private static readonly Func<bool> IsGridEnabled =
      () => ModConfig.General.EnableGrid.Value;
    /// <summary>
    /// This check comes from the eyedropper itself, not from a config flag, and all three sampling
    /// actions share it.
    /// </summary>
    private static readonly Func<bool> IsSamplingAvailable =
      () => PieceEyedropper.IsCustomSamplingAvailable();

    /// <summary>
    /// There is no default keyboard key, so the gamepad binding is the default input. The handler
    /// is the same +1 shift that IncreaseStepPreset uses.
    /// </summary>
    public static readonly BuildAction CycleStepPreset = Add(new BuildAction(
      name: "CycleStepPreset",
      displayName: "Cycle Step Preset",
      key: KeyCode.None,
      description:
        "Selects the next larger rotation and nudge step preset while the layer button is held. " +
        "Coarse wraps to UltraFine.",
      onPressed: _ => BuildStateManager.ShiftStepPreset(1),
      isAvailable: IsPrecisionActive,
      gamepad: new GamepadBinding(InputManager.GamepadButton.LeftStickButton)));

    /// <summary>
    /// This action is also gamepad-only by default. The three Select*Axis keyboard actions name it
    /// in shadows.
    /// </summary>
    public static readonly BuildAction CycleAxis = Add(new BuildAction(
      name: "CycleAxis",
      displayName: "Cycle Rotation Axis",
      key: KeyCode.None,
      description:
        "Selects the next rotation axis (Yaw, Pitch, Roll) while the layer button is held.",
      onPressed: _ => BuildStateManager.CycleAxis(),
      isAvailable: IsPrecisionActive,
      gamepad: new GamepadBinding(InputManager.GamepadButton.RightTrigger)));

    /// <summary>
    /// The handler is a method group, so the controller receives the player. Most other actions use
    /// lambdas that discard the player with _.
    /// </summary>
    public static readonly BuildAction TogglePrecisionMode = Add(new BuildAction(
      name: "TogglePrecisionMode",
      displayName: "Toggle Precision Mode",
      key: KeyCode.F6,
      description:
        "Toggles Precision Mode (pitch, yaw, and roll rotation gizmo, piece nudging, and " +
        "Precision controls panel).",
      onPressed: PlacementGhostController.TogglePrecisionMode,
      isAvailable: CanTogglePrecision));

    /// <summary>
    /// Availability depends only on its config flag, so this works with Precision Mode off.
    /// </summary>
    public static readonly BuildAction ToggleBuildCamera = Add(new BuildAction(
      name: "ToggleBuildCamera",
      displayName: "Toggle Build Camera",
      key: KeyCode.B,
      description: "Toggles the Build Camera while a build tool is equipped.",
      onPressed: _ => BuildStateManager.ToggleBuildCamera(),
      isAvailable: IsBuildCameraEnabled));

    /// <summary>
    /// The second GamepadBinding argument supplies gamepad-specific description text.
    /// </summary>
    public static readonly BuildAction ToggleGhostFreeze = Add(new BuildAction(
      name: "ToggleGhostFreeze",
      displayName: "Toggle Freeze Ghost",
      key: KeyCode.F7,
      description:
        "Pins or unpins the active placement ghost in place for inspection, rotation, and nudging.",
      onPressed: PlacementGhostController.ToggleGhostFreeze,
      isAvailable: IsPrecisionActive,
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.LeftTrigger,
        "Pins or unpins the active placement ghost while the layer button is held.")));

    /// <summary>
    /// Passes -1 to ShiftStepPreset, the opposite direction of IncreaseStepPreset's +1.
    /// </summary>
    public static readonly BuildAction DecreaseStepPreset = Add(new BuildAction(
      name: "DecreaseStepPreset",
      displayName: "Decrease Step Preset",
      key: KeyCode.Minus,
      description:
        "Selects the next smaller rotation and nudge step preset. UltraFine wraps to Coarse.",
      onPressed: _ => BuildStateManager.ShiftStepPreset(-1),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// Names CycleStepPreset in shadows. Both call ShiftStepPreset(1), so the keyboard and the
    /// gamepad step the preset the same way.
    /// </summary>
    public static readonly BuildAction IncreaseStepPreset = Add(new BuildAction(
      name: "IncreaseStepPreset",
      displayName: "Increase Step Preset",
      key: KeyCode.Equals,
      description:
        "Selects the next larger rotation and nudge step preset. Coarse wraps to UltraFine.",
      onPressed: _ => BuildStateManager.ShiftStepPreset(1),
      isAvailable: IsPrecisionActive,
      shadows: CycleStepPreset));

    /// <summary>
    /// The bracket and backslash keys form one cluster: ] doubles, [ halves and \ resets the
    /// multiplier.
    /// </summary>
    public static readonly BuildAction DoubleStepMultiplier = Add(new BuildAction(
      name: "DoubleStepMultiplier",
      displayName: "Double Step Multiplier",
      key: KeyCode.RightBracket,
      description:
        "Doubles the active rotation and nudge step multiplier (up to 8x).",
      onPressed: _ => BuildStateManager.DoubleStepMultiplier(),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction HalveStepMultiplier = Add(new BuildAction(
      name: "HalveStepMultiplier",
      displayName: "Halve Step Multiplier",
      key: KeyCode.LeftBracket,
      description:
        "Halves the active rotation and nudge step multiplier (down to 0.125x).",
      onPressed: _ => BuildStateManager.HalveStepMultiplier(),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction ResetStepMultiplier = Add(new BuildAction(
      name: "ResetStepMultiplier",
      displayName: "Reset Step Multiplier",
      key: KeyCode.Backslash,
      description:
        "Resets the rotation and nudge step multiplier to 1x.",
      onPressed: _ => BuildStateManager.ResetStepMultiplier(),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// H, J and K select the axes and all three name CycleAxis in shadows. Only Yaw is a plain
    /// select; Pitch and Roll call toggle methods.
    /// </summary>
    public static readonly BuildAction SelectYawAxis = Add(new BuildAction(
      name: "SelectYawAxis",
      displayName: "Select Yaw Axis",
      key: KeyCode.H,
      description: "Selects the horizontal (Yaw) rotation axis.",
      onPressed: _ => BuildStateManager.SelectYawAxis(),
      isAvailable: IsPrecisionActive,
      shadows: CycleAxis));

    /// <summary>
    /// Calls TogglePitchAxis instead of a plain select, which is what lets a second press return to
    /// Yaw.
    /// </summary>
    public static readonly BuildAction SelectPitchAxis = Add(new BuildAction(
      name: "SelectPitchAxis",
      displayName: "Select Pitch Axis",
      key: KeyCode.J,
      description:
        "Selects the forward/backward tilt (Pitch) rotation axis, or returns to Yaw when " +
        "pressed again.",
      onPressed: _ => BuildStateManager.TogglePitchAxis(),
      isAvailable: IsPrecisionActive,
      shadows: CycleAxis));

    public static readonly BuildAction SelectRollAxis = Add(new BuildAction(
      name: "SelectRollAxis",
      displayName: "Select Roll Axis",
      key: KeyCode.K,
      description:
        "Selects the side-to-side tilt (Roll) rotation axis, or returns to Yaw when " +
        "pressed again.",
      onPressed: _ => BuildStateManager.ToggleRollAxis(),
      isAvailable: IsPrecisionActive,
      shadows: CycleAxis));

    /// <summary>
    /// Alpha0 and Alpha9 are Unity's top-row 0 and 9 keys, not the numeric keypad keys.
    /// </summary>
    public static readonly BuildAction CycleRotationFrame = Add(new BuildAction(
      name: "CycleRotationFrame",
      displayName: "Cycle Rotation Frame",
      key: KeyCode.Alpha0,
      description: "Switches between World and Local rotation frames.",
      onPressed: _ => BuildStateManager.CycleRotationFrame(),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction ToggleRoofMode = Add(new BuildAction(
      name: "ToggleRoofMode",
      displayName: "Toggle Roof Mode",
      key: KeyCode.L,
      description:
        "Aligns rotation and nudge axes along 45-degree corner roof slopes.",
      onPressed: _ => BuildStateManager.ToggleRoofMode(),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// ActiveAxis is read when the key is pressed, not when the field is declared, so the reset
    /// always targets the axis selected at that moment.
    /// </summary>
    public static readonly BuildAction ResetActiveAxis = Add(new BuildAction(
      name: "ResetActiveAxis",
      displayName: "Reset Active Axis",
      key: KeyCode.Alpha9,
      description: "Resets rotation on the selected axis.",
      onPressed: _ => PieceRotationEngine.ResetAxis(
        BuildStateManager.ActiveAxis),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction ResetAllAxes = Add(new BuildAction(
      name: "ResetAllAxes",
      displayName: "Reset All Axes",
      key: KeyCode.Backspace,
      description: "Resets piece rotation on all axes.",
      onPressed: _ => PieceRotationEngine.ResetAllRotators(),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction MirrorPieceRotation = Add(new BuildAction(
      name: "MirrorPieceRotation",
      displayName: "Mirror Piece Rotation",
      key: KeyCode.Quote,
      description:
        "Mirrors the piece rotation left to right across the grid line nearest to the view " +
        "direction. Anchor the Local Grid to a piece of the build first if the build is turned " +
        "relative to the world.",
      onPressed: PieceRotationEngine.MirrorRotation,
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// Unlike most handlers here, this one passes the player on to FlipAxis together with the
    /// current axis.
    /// </summary>
    public static readonly BuildAction FlipActiveAxis = Add(new BuildAction(
      name: "FlipActiveAxis",
      displayName: "Flip Active Axis",
      key: KeyCode.Slash,
      description: "Turns the piece 180 degrees on the selected axis.",
      onPressed: player => PieceRotationEngine.FlipAxis(
        player,
        BuildStateManager.ActiveAxis),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// The six nudge actions have no press handler and no availability check. Each frame the router
    /// polls their buttons and chord bindings and applies its own repeat delay. It does this only
    /// while Precision Mode is active, so nudges take effect only in that mode.
    /// </summary>
    public static readonly BuildAction NudgeForward = Add(new BuildAction(
      name: "NudgeForward",
      displayName: "Nudge Forward",
      key: KeyCode.UpArrow,
      description:
        "Nudges the active placement ghost or edited piece forward in the active nudge frame.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.DPadUp,
        "Nudges the active placement ghost or edited piece forward while the layer button is held.")));

    public static readonly BuildAction NudgeBackward = Add(new BuildAction(
      name: "NudgeBackward",
      displayName: "Nudge Backward",
      key: KeyCode.DownArrow,
      description:
        "Nudges the active placement ghost or edited piece backward in the active nudge frame.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.DPadDown,
        "Nudges the active placement ghost or edited piece backward while the layer button is held.")));

    public static readonly BuildAction NudgeLeft = Add(new BuildAction(
      name: "NudgeLeft",
      displayName: "Nudge Left",
      key: KeyCode.LeftArrow,
      description:
        "Nudges the active placement ghost or edited piece left in the active nudge frame.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.DPadLeft,
        "Nudges the active placement ghost or edited piece left while the layer button is held.")));

    public static readonly BuildAction NudgeRight = Add(new BuildAction(
      name: "NudgeRight",
      displayName: "Nudge Right",
      key: KeyCode.RightArrow,
      description:
        "Nudges the active placement ghost or edited piece right in the active nudge frame.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.DPadRight,
        "Nudges the active placement ghost or edited piece right while the layer button is held.")));

    /// <summary>
    /// Up and down nudges use PageUp/PageDown and the shoulder buttons, and the router turns them
    /// into the Y component.
    /// </summary>
    public static readonly BuildAction NudgeUp = Add(new BuildAction(
      name: "NudgeUp",
      displayName: "Nudge Up",
      key: KeyCode.PageUp,
      description:
        "Nudges the active placement ghost or edited piece upward.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.RightShoulder,
        "Nudges the active placement ghost or edited piece upward while the layer button is held.")));

    public static readonly BuildAction NudgeDown = Add(new BuildAction(
      name: "NudgeDown",
      displayName: "Nudge Down",
      key: KeyCode.PageDown,
      description:
        "Nudges the active placement ghost or edited piece downward.",
      gamepad: new GamepadBinding(
        InputManager.GamepadButton.LeftShoulder,
        "Nudges the active placement ghost or edited piece downward while the layer button is held.")));

    public static readonly BuildAction CycleTranslationFrame = Add(new BuildAction(
      name: "CycleTranslationFrame",
      displayName: "Cycle Nudge Frame",
      key: KeyCode.End,
      description:
        "Switches nudge directions between Local (piece) and World frames.",
      onPressed: _ => BuildStateManager.CycleTranslationFrame(),
      isAvailable: IsPrecisionActive));

    public static readonly BuildAction ResetNudge = Add(new BuildAction(
      name: "ResetNudge",
      displayName: "Reset Nudge",
      key: KeyCode.Home,
      description: "Resets piece nudge offset to its starting position.",
      onPressed: _ => PieceTranslationEngine.ResetNudge(),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// Routed through PlacementGhostController, not BuildStateManager like the single-setting
    /// resets above.
    /// </summary>
    public static readonly BuildAction ResetBuildSettings = Add(new BuildAction(
      name: "ResetBuildSettings",
      displayName: "Reset Build Settings",
      key: KeyCode.F10,
      description:
        "Resets piece rotation, nudge, axis, rotation and nudge frames, Roof Mode, step preset, " +
        "step multiplier, and grid settings to their defaults.",
      onPressed: _ => PlacementGhostController.ResetBuildSettings(),
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// The four grid actions are gated only by the grid config flag, so they work with Precision
    /// Mode off.
    /// </summary>
    public static readonly BuildAction ToggleGridSnap = Add(new BuildAction(
      name: "ToggleGridSnap",
      displayName: "Toggle Grid Snap",
      key: KeyCode.Y,
      description: "Toggles grid snapping.",
      onPressed: _ => BuildStateManager.ToggleGridSnap(),
      isAvailable: IsGridEnabled));

    public static readonly BuildAction ToggleGridOverlay = Add(new BuildAction(
      name: "ToggleGridOverlay",
      displayName: "Toggle Grid Overlay",
      key: KeyCode.U,
      description: "Shows or hides the grid overlay independently of grid snapping.",
      onPressed: PlacementGhostController.ToggleGridOverlay,
      isAvailable: IsGridEnabled));

    public static readonly BuildAction ToggleLocalGrid = Add(new BuildAction(
      name: "ToggleLocalGrid",
      displayName: "Toggle Local Grid",
      key: KeyCode.I,
      description:
        "Anchors the grid origin and horizontal angle to the piece you are aiming at, or " +
        "switches back to the World grid.",
      onPressed: PlacementGhostController.ToggleLocalGrid,
      isAvailable: IsGridEnabled));

    public static readonly BuildAction ToggleGridSurface = Add(new BuildAction(
      name: "ToggleGridSurface",
      displayName: "Toggle Grid Surface",
      key: KeyCode.O,
      description:
        "Switches the grid overlay between Terrain (follows ground height) and Flat.",
      onPressed: _ => BuildStateManager.ToggleGridSurface(),
      isAvailable: IsGridEnabled));

    public static readonly BuildAction CycleGridSize = Add(new BuildAction(
      name: "CycleGridSize",
      displayName: "Cycle Grid Size",
      key: KeyCode.P,
      description:
        "Cycles grid cell size through 0.5m, 1.0m, 2.0m, and 4.0m.",
      onPressed: _ => BuildStateManager.CycleGridSize(),
      isAvailable: IsGridEnabled));

    /// <summary>
    /// Z, N and ; share the eyedropper availability check. The third of them does both the piece
    /// selection and the rotation copy in one press.
    /// </summary>
    public static readonly BuildAction SamplePiece = Add(new BuildAction(
      name: "SamplePiece",
      displayName: "Sample Piece",
      key: KeyCode.Z,
      description:
        "Selects the piece you are aiming at in the active build menu.",
      onPressed: PieceEyedropper.SampleTargetPiece,
      isAvailable: IsSamplingAvailable));

    public static readonly BuildAction MatchPieceRotation = Add(new BuildAction(
      name: "MatchPieceRotation",
      displayName: "Match Piece Rotation",
      key: KeyCode.N,
      description:
        "Copies the rotation of the piece you are aiming at onto the active placement ghost.",
      onPressed: PieceEyedropper.SampleTargetRotation,
      isAvailable: IsSamplingAvailable));

    public static readonly BuildAction SamplePieceAndRotation = Add(new BuildAction(
      name: "SamplePieceAndRotation",
      displayName: "Sample Piece and Rotation",
      key: KeyCode.Semicolon,
      description:
        "Selects the piece you are aiming at in the active build menu and copies its rotation.",
      onPressed: PieceEyedropper.SampleTargetPieceAndRotation,
      isAvailable: IsSamplingAvailable));

    /// <summary>
    /// Starting an edit needs Precision Mode. The commit and cancel actions below have no handler
    /// or availability check because the router reads their buttons directly during an in-place
    /// edit, before any other build input.
    /// </summary>
    public static readonly BuildAction TogglePieceEdit = Add(new BuildAction(
      name: "TogglePieceEdit",
      displayName: "Toggle In-Place Edit",
      key: KeyCode.F8,
      description:
        "Starts moving the piece you are aiming at, or saves the move when pressed again.",
      onPressed: PieceEditController.TryTogglePieceEdit,
      isAvailable: IsPrecisionActive));

    /// <summary>
    /// With no handler this never fires through the press path. Its button is read only in the
    /// router's commit check.
    /// </summary>
    public static readonly BuildAction CommitPieceEdit = Add(new BuildAction(
      name: "CommitPieceEdit",
      displayName: "Commit In-Place Edit",
      key: KeyCode.Insert,
      description:
        "Saves the new position and rotation of the edited piece."));

    public static readonly BuildAction CancelPieceEdit = Add(new BuildAction(
      name: "CancelPieceEdit",
      displayName: "Cancel In-Place Edit",
      key: KeyCode.Delete,
      description:
        "Cancels moving the piece and restores its original position and rotation."));

    /// <summary>
    /// No press handler is given, so the router's press path never fires this action.
    /// </summary>
    public static readonly BuildAction OpenBuildRadial = Add(new BuildAction(
      name: "OpenBuildRadial",
      displayName: "Open Build Radial",
      key: KeyCode.F4,
      description:
        "Opens or closes the build radial menu while a build tool is equipped."));

    // Gamepad settings bound ahead of the others.
    private static readonly BuildAction[] GamepadSettingOrder =
    {
      NudgeForward,
      NudgeBackward,
      NudgeLeft,
      NudgeRight,
      NudgeUp,
      NudgeDown,
      CycleAxis,
      ToggleGhostFreeze,
      CycleStepPreset
    };

    /// <summary>
    /// A read-only view over the live list in declaration order. The router indexes its chord state
    /// in parallel with it.
    /// </summary>
    public static IReadOnlyList<BuildAction> All => Actions;

    /// <summary>
    /// Binds every registered action in declaration order.
    /// </summary>
    public static void BindConfig(ConfigSection section)
    {
      for (int index = 0; index < Actions.Count; index++)
      {
        Actions[index].BindConfig(section);
      }
    }

    public static void BindGamepadConfig(ConfigSection section)
    {
      // The listed settings come first; the rest follow in registration order.
      for (int index = 0; index < GamepadSettingOrder.Length; index++)
      {
        GamepadSettingOrder[index].BindGamepadConfig(section);
      }

      // This pass walks the whole list, including the actions already bound in the loop above.
      for (int index = 0; index < Actions.Count; index++)
      {
        Actions[index].BindGamepadConfig(section);
      }
    }

    /// <summary>
    /// Registers each action's input button in declaration order.
    /// </summary>
    public static void RegisterButtons()
    {
      for (int index = 0; index < Actions.Count; index++)
      {
        Actions[index].RegisterButton();
      }
    }

    /// <summary>
    /// Appends the action and returns the same instance, so each field initializer stores and
    /// registers its action in one expression.
    /// </summary>
    private static BuildAction Add(BuildAction action)
    {
      Actions.Add(action);
      return action;
    }
  }
}
