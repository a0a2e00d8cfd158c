/*
 * Hooks the native placement loop so the placement ghost controller and rotation engine can steer
 * the ghost. Each UpdatePlacement is bracketed: an early prefix may suppress input, a last-running
 * prefix captures the live ghost, and a first-running postfix restores it if needed. Selection and
 * ghost setup, placing and rotation-permission calls forward to the controller or rotation engine.
 * UpdatePlacementGhost can be replaced outright by a prefix, then gets a precision offset and
 * finally a frozen-transform reapply. A transpiler also routes the native yaw rotation through the
 * rotation engine.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Rotation;
using UnityEngine;

namespace QuaraVel.Patches;

[HarmonyPatch(typeof(Player))]
public static class PlacementGhostPatches {
    /// <summary>
    /// Looked up by name because the native rotation step counter is private; the transpiler uses
    /// it to find where the ghost yaw is built.
    /// </summary>
    private static readonly FieldInfo PlayerPlaceRotationField = AccessTools.Field(typeof(Player), "m_placeRotation");

    /// <summary>
    /// The three-float overload is named explicitly because Quaternion.Euler also has a Vector3
    /// overload, and the IL match must hit the float call.
    /// </summary>
    private static readonly MethodInfo QuaternionEulerMethod = AccessTools.Method(typeof(Quaternion), nameof(Quaternion.Euler), new[] {
        typeof(float),
        typeof(float),
        typeof(float)
    });

    private static readonly MethodInfo ResolveTargetRotationMethod = AccessTools.Method(typeof(PieceRotationEngine), nameof(PieceRotationEngine.ResolveTargetRotation));

    [HarmonyPatch(nameof(Player.UpdatePlacement))]
    [HarmonyPrefix]
    static void UpdatePlacementPrefix(ref bool takeInput) {
        PlacementGhostController.SuppressPlacementInput(ref takeInput);
    }

    /// <summary>
    ///     Capture the live ghost before the native UpdatePlacement runs and put it back if the native call removed it.
    /// </summary>
    [HarmonyPatch(nameof(Player.UpdatePlacement))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    static void UpdatePlacementCapturePrefix(Player __instance, out GameObject __state) {
        __state = PlacementGhostController.CaptureActiveGhost(__instance);
    }

    /// <summary>
    /// __runOriginal is false when some prefix skipped the native method, which lets the restore
    /// step tell a skipped call from one that ran and removed the ghost.
    /// </summary>
    [HarmonyPatch(nameof(Player.UpdatePlacement))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.First)]
    static void UpdatePlacementPostfix(Player __instance, GameObject __state, bool __runOriginal) {
        PlacementGhostController.RestoreGhostAfterUpdatePlacement(__instance, __state, __runOriginal);
    }

    [HarmonyPatch(nameof(Player.SetSelectedPiece), typeof(Vector2Int))]
    [HarmonyPrefix]
    static void SetSelectedPiecePrefix(Player __instance, Vector2Int p) {
        PlacementGhostController.OnSelectedPieceChanging(__instance, p);
    }

    [HarmonyPatch(nameof(Player.SetupPlacementGhost))]
    [HarmonyPrefix]
    static void SetupPlacementGhostPrefix(Player __instance) {
        PlacementGhostController.BeforeSetupPlacementGhost(__instance);
    }

    [HarmonyPatch(nameof(Player.SetupPlacementGhost))]
    [HarmonyPostfix]
    static void SetupPlacementGhostPostfix(Player __instance) {
        PlacementGhostController.AfterSetupPlacementGhost(__instance);
    }

    [HarmonyPatch(nameof(Player.TryPlacePiece))]
    [HarmonyPostfix]
    static void TryPlacePiecePostfix(Player __instance, bool __result) {
        PlacementGhostController.OnTryPlacePieceCompleted(__instance, __result);
    }

    [HarmonyPatch(nameof(Player.PlacePiece))]
    [HarmonyPostfix]
    static void PlacePiecePostfix() {
        PlacementGhostController.OnPiecePlaced();
    }

    /// <summary>
    /// Runs first; returning false skips the native ghost update when the controller takes over
    /// positioning.
    /// </summary>
    [HarmonyPatch(nameof(Player.UpdatePlacementGhost))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    static bool UpdatePlacementGhostPrefix(Player __instance, bool flashGuardStone) {
        return PlacementGhostController.TryOverridePlacementGhost(__instance, flashGuardStone);
    }

    /// <summary>
    /// VeryHigh places this before the Last postfix below, so the precision offset is applied first
    /// and a frozen transform can still overwrite it.
    /// </summary>
    [HarmonyPatch(nameof(Player.UpdatePlacementGhost))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.VeryHigh)]
    static void UpdatePlacementGhostPostfix(Player __instance, bool flashGuardStone) {
        PlacementGhostController.ApplyPrecisionGhostOffset(__instance, flashGuardStone);
    }

    /// <summary>
    /// Runs after all other postfixes so a frozen ghost's transform is the final write of the
    /// frame.
    /// </summary>
    [HarmonyPatch(nameof(Player.UpdatePlacementGhost))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    static void UpdatePlacementGhostFrozenPostfix(Player __instance) {
        PlacementGhostController.ReapplyFrozenGhostTransform(__instance);
    }

    [HarmonyPatch(nameof(Player.CanRotatePiece))]
    [HarmonyPostfix]
    static void CanRotatePiecePostfix(ref bool __result) {
        PieceRotationEngine.OverrideCanRotatePiece(ref __result);
    }

    [HarmonyPatch(nameof(Player.UpdatePlacementGhost))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> UpdatePlacementGhostTranspiler(IEnumerable<CodeInstruction> instructions) {
        // Matches the sequence that loads the rotation counter, converts it to float, multiplies,
        // pushes a float constant and calls Quaternion.Euler. MatchEndForward leaves the cursor on
        // the Euler call, and Advance(1) steps past it, so the inserted call receives the freshly
        // built quaternion on the stack and its result flows on in its place. If the pattern is
        // absent, ThrowIfInvalid makes patching fail loudly instead of leaving the ghost
        // unrotated.
        return new CodeMatcher(instructions)
            .MatchEndForward(
                new CodeMatch(OpCodes.Ldfld, PlayerPlaceRotationField),
                new CodeMatch(OpCodes.Conv_R4),
                new CodeMatch(OpCodes.Mul),
                new CodeMatch(OpCodes.Ldc_R4),
                new CodeMatch(OpCodes.Call, QuaternionEulerMethod))
            .ThrowIfInvalid("Could not locate Player.UpdatePlacementGhost placeRotation Euler calculation.")
            .Advance(1)
            .InsertAndAdvance(new CodeInstruction(OpCodes.Call, ResolveTargetRotationMethod))
            .InstructionEnumeration();
    }
}
