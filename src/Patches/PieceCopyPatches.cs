using HarmonyLib;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.Sampling;
namespace QuaraVel.Patches;

/// <summary>
///     Intercepts <see cref="Player.CopyPiece" /> to use our eyedropper.
///     Also syncs <see cref="PieceRotationEngine" />'s yaw state after a successful copy.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.CopyPiece))]
public static class PieceCopyPatches {
    /// <summary>
    /// Returning false skips native CopyPiece. __result then stays false, so the postfix sync does
    /// not run.
    /// </summary>
    [HarmonyPrefix]
    static bool Prefix(Player __instance) {
        return PieceEyedropper.ResolveNativeCopy(__instance);
    }

    /// <summary>
    ///     After a successful CopyPiece, sync our yaw counter to the native value.
    /// </summary>
    [HarmonyPostfix]
    static void Postfix(Player __instance, bool __result) {
        // Syncs only when the copy reported success.
        if (__result) PieceRotationEngine.SyncNativeYaw(__instance);
    }
}
