/*
 * Reads build input each frame for the local player and routes it. Opening the radial menu, or
 * committing or cancelling an in-place edit, ends the frame early; otherwise rotation and nudge
 * input go to their engines and at most one BuildAction fires. Gamepad chords are checked before
 * keyboard keys, and chord state is kept between frames to detect new presses.
 */
using System;
using QuaraVel.Configuration;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.State;
using QuaraVel.Core.Translation;
using QuaraVel.Core.UI.Radial;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Input
{
  public static class BuildInputRouter
  {
    /// <summary>
    /// Seconds between repeated nudges while a direction is held. Holding from t=5.00 fires at 5.00
    /// and then on the first frame at or after 5.12.
    /// </summary>
    private const float NudgeRepeatDelay = 0.12f;

    /// <summary>
    /// Holds last frame's chord state, one slot per action, indexed like BuildActions.All. Reading
    /// All here runs BuildActions' static setup first, so the count includes every action.
    /// </summary>
    private static readonly bool[] ChordHeld =
      new bool[BuildActions.All.Count];

    private static float _nextNudgeTime;

    /// <summary>
    /// Returns false without running anything when the action has no handler or is unavailable, so
    /// callers can try another action.
    /// </summary>
    public static bool TryPress(BuildAction action, Player player)
    {
      if (action.OnPressed == null || !action.IsAvailable())
      {
        return false;
      }

      if (ModConfig.IsDebugLogging)
      {
        Plugin.LogDebug(
          $"[BuildInputRouter] Action captured: '{action.Name}'.");
      }

      action.OnPressed(player);
      return true;
    }

    public static void ProcessInput(Player player)
    {
      if (!ModConfig.General.EnableMod.Value ||
          player != Player.m_localPlayer ||
          !player.InPlaceMode())
      {
        return;
      }

      if (InputUtils.IsTextInputOrMenuOpen())
      {
        return;
      }

      if (GamepadChordLayer.WasTapped ||
          BuildRadialMenu.TryConsumeToggleKey())
      {
        Plugin.LogDebug("[BuildInputRouter] Action captured: 'OpenBuildRadial'.");
        BuildRadialMenu.Open(player);
        return;
      }

      // Returning here means nothing else reads input in the frame that ends an edit.
      if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit &&
          CheckPieceEditCommitCancel())
      {
        return;
      }

      // Rotation is gated on the config flag rather than on Precision Mode being on, unlike
      // nudging below.
      if (ModConfig.General.EnablePrecision.Value)
      {
        PieceRotationEngine.UpdatePlacementInput(player, GetRotationStepSign());
      }

      if (BuildStateManager.IsPrecisionModeActive)
      {
        PieceTranslationEngine.UpdateNudgeInput(
          player,
          GetRawNudgeSigns());
      }

      if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit)
      {
        PieceEditController.UpdateEditMode(player);
      }

      if (!CheckChordActions(player))
      {
        CheckKeyActions(player);
      }
    }

    private static int GetRotationStepSign()
    {
      float scrollDelta = ZInput.GetMouseScrollWheel();
      // A small dead zone on the wheel. Any real scroll overrides the gamepad gesture, and only
      // its sign is used.
      if (Mathf.Abs(scrollDelta) > 0.001f)
      {
        return Math.Sign(scrollDelta);
      }

      return GamepadRotationGesture.ReadStepSign(Time.deltaTime);
    }

    private static Vector3Int GetRawNudgeSigns()
    {
      int xSign = 0;
      int ySign = 0;
      int forwardBackwardSign = 0;

      if (IsNudgeHeld(BuildActions.NudgeForward)) forwardBackwardSign++;
      if (IsNudgeHeld(BuildActions.NudgeBackward)) forwardBackwardSign--;
      if (IsNudgeHeld(BuildActions.NudgeRight)) xSign++;
      if (IsNudgeHeld(BuildActions.NudgeLeft)) xSign--;
      if (IsNudgeHeld(BuildActions.NudgeUp)) ySign++;
      if (IsNudgeHeld(BuildActions.NudgeDown)) ySign--;

      // Opposite directions cancel, so forward plus backward gives 0. With nothing left, the timer
      // resets and the next press nudges at once.
      if (xSign == 0 && ySign == 0 && forwardBackwardSign == 0)
      {
        _nextNudgeTime = 0f;
        return Vector3Int.zero;
      }

      if (Time.time < _nextNudgeTime)
      {
        return Vector3Int.zero;
      }

      _nextNudgeTime = Time.time + NudgeRepeatDelay;
      // x is right/left, y is up/down and z is forward/backward.
      return new Vector3Int(xSign, ySign, forwardBackwardSign);
    }

    // A nudge step is held when its keyboard key is held or the held chord
    // maps to it.
    private static bool IsNudgeHeld(BuildAction action)
    {
      return ZInput.GetButton(action.Button.Name) ||
             GamepadChordLayer.IsChordHeld(action);
    }

    private static bool IsGamepadCommitPressed()
    {
      return GamepadChordLayer.IsBuildInputActive &&
             !GamepadChordLayer.IsHeld &&
             ZInput.GetButtonDown("JoyPlace") &&
             !ZInput.GetButton("JoyAltKeys");
    }

    // A short press of the remove button cancels an edit.
    private static bool IsGamepadCancelPressed()
    {
      return GamepadChordLayer.IsBuildInputActive &&
             !GamepadChordLayer.IsHeld &&
             ZInput.GetButtonUp("JoyRemove") &&
             ZInput.GetButtonLastPressedTimer("JoyRemove") < GamepadChordLayer.TapThreshold;
    }

    /// <summary>
    /// Commit is checked first, so if both buttons go down in the same frame the edit is committed.
    /// </summary>
    private static bool CheckPieceEditCommitCancel()
    {
      if (ZInput.GetButtonDown(
            BuildActions.CommitPieceEdit.Button.Name) ||
          IsGamepadCommitPressed())
      {
        Plugin.LogDebug(
          "[BuildInputRouter] Action captured: 'CommitPieceEdit'.");
        PieceEditController.CommitEdit();
        return true;
      }

      if (ZInput.GetButtonDown(
            BuildActions.CancelPieceEdit.Button.Name) ||
          IsGamepadCancelPressed())
      {
        Plugin.LogDebug(
          "[BuildInputRouter] Action captured: 'CancelPieceEdit'.");
        PieceEditController.CancelEdit();
        return true;
      }

      return false;
    }

    // Edge-detects the held chord across the actions with a press handler and
    // fires at most one newly pressed action per frame.
    private static bool CheckChordActions(Player player)
    {
      var actions = BuildActions.All;
      BuildAction newlyHeld = null;

      for (int index = 0; index < actions.Count; index++)
      {
        BuildAction action = actions[index];
        if (action.OnPressed == null)
        {
          continue;
        }

        bool held = GamepadChordLayer.IsChordHeld(action);
        // Only the first new chord in list order is kept, but every slot still updates. Another
        // action newly held in the same frame is therefore not treated as new on the next frame.
        if (held && !ChordHeld[index] && newlyHeld == null)
        {
          newlyHeld = action;
        }

        ChordHeld[index] = held;
      }

      // If the chosen action is unavailable this returns false, and the keyboard keys are checked
      // instead.
      return newlyHeld != null && TryPress(newlyHeld, player);
    }

    private static void CheckKeyActions(Player player)
    {
      var actions = BuildActions.All;
      for (int index = 0; index < actions.Count; index++)
      {
        BuildAction action = actions[index];
        if (action.OnPressed == null || !action.HasKey)
        {
          continue;
        }

        // Stops at the first key that fires. An unavailable action lets the loop go on to later
        // actions.
        if (ZInput.GetButtonDown(action.Button.Name) &&
            TryPress(action, player))
        {
          return;
        }
      }
    }
  }
}
