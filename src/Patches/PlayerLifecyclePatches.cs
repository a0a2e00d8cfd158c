/*
 * Ties build-session state to the local player's lifecycle: set-up when the player becomes local,
 * teardown before it is destroyed, and per-frame session and input handling after each
 * Player.Update. The build camera can also veto the controller's input flag.
 */
using HarmonyLib;
using QuaraVel.Core.Camera;
using QuaraVel.Core.Input;
using QuaraVel.Core.Placement;

namespace QuaraVel.Patches;

[HarmonyPatch]
public static class PlayerLifecyclePatches {
    [HarmonyPatch(typeof(Player), nameof(Player.SetLocalPlayer))]
    [HarmonyPostfix]
    static void SetLocalPlayerPostfix(Player __instance) {
        PlacementGhostController.OnLocalPlayerReady(__instance);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
    [HarmonyPrefix]
    static void OnDestroyPrefix(Player __instance) {
        PlacementGhostController.OnPlayerDestroyed(__instance);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    [HarmonyPostfix]
    static void UpdatePostfix(Player __instance) {
        // Session lifecycle is updated before input routing so input is processed against the
        // current session state for this frame.
        PlacementGhostController.UpdateSessionLifecycle(__instance);
        BuildInputRouter.ProcessInput(__instance);
    }

    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
    [HarmonyPostfix]
    static void TakeInputPostfix(ref bool __result) {
        // Postfix on the result, so the camera controller sees the native decision and can only
        // replace it afterwards.
        BuildCameraController.OverrideTakeInput(ref __result);
    }
}
