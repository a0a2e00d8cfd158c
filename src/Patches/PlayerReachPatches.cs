using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using QuaraVel.Core.Placement;

namespace QuaraVel.Patches;

/// <summary>
///     Expands reach only inside the native range methods and restores it afterwards, without mutating Player
///     across ticks.
/// </summary>
[HarmonyPatch]
public static class PlayerReachPatches {
    /// <summary>
    /// One prefix/finalizer set covers all four methods; each is looked up by name among Player's
    /// declared methods only.
    /// </summary>
    [HarmonyTargetMethods]
    static IEnumerable<MethodBase> TargetMethods() {
        yield return AccessTools.DeclaredMethod(typeof(Player), "PieceRayTest");
        yield return AccessTools.DeclaredMethod(typeof(Player), "UpdateWearNTearHover");
        yield return AccessTools.DeclaredMethod(typeof(Player), "CopyPiece");
        yield return AccessTools.DeclaredMethod(typeof(Player), "RemovePiece");
    }

    /// <summary>
    /// The value returned here is the original reach, which the finalizer restores.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    static void Prefix(Player __instance, out float __state) {
        __state = BuildReachService.ApplyReachExpansion(__instance);
    }

    /// <summary>Run again after other prefixes so preview and action see the same expanded range.</summary>
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    static void EnforcePrefix(Player __instance) {
        // The return value is ignored; saving it would overwrite the original with the already
        // expanded reach.
        BuildReachService.ApplyReachExpansion(__instance);
    }

    /// <summary>
    /// Runs even if the method throws. Last, so other finalizers still see the expanded range.
    /// </summary>
    [HarmonyFinalizer]
    [HarmonyPriority(Priority.Last)]
    static void Finalizer(Player __instance, float __state) {
        BuildReachService.RestoreReach(__instance, __state);
    }
}
