using HarmonyLib;
using QuaraVel.Core.Validation;

namespace QuaraVel.Patches;

/// <summary>
///  Scopes the repair/remove target only during the native <see cref="Player.CheckCanRemovePiece" /> check,
///  and clears it again afterwards even if the check throws.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.CheckCanRemovePiece))]
public static class PlayerStationCheckPatches {
    [HarmonyPrefix]
    private static void Prefix(Piece piece) {
        // The target is set only for the duration of the native call; at any other time readers
        // see null.
        PlacementValidator.RepairOrRemoveTarget = piece;
    }

    /// <summary>
    /// A finalizer runs even when the original throws, so the target never leaks into later checks.
    /// </summary>
    [HarmonyFinalizer]
    private static void Finalizer() {
        PlacementValidator.RepairOrRemoveTarget = null;
    }
}
