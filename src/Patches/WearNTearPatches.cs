using HarmonyLib;
using QuaraVel.Core.Placement;

namespace QuaraVel.Patches;

/// <summary>
///     While we are actively editing a placed piece, wear updates driven by WearNTearUpdater are deferred
///     until the edit is committed or cancelled.
/// </summary>
[HarmonyPatch(typeof(WearNTearUpdater), nameof(WearNTearUpdater.Update))]
public static class WearNTearPatches {
    /// <summary>
    /// The prefix returns void and cannot skip the native pass; any deferral happens inside the
    /// controller.
    /// </summary>
    [HarmonyPrefix]
    static void UpdatePrefix(WearNTearUpdater __instance) {
        PieceEditController.DeferWearNTearIfEditing(__instance);
    }
}
