using HarmonyLib;
using QuaraVel.Core.Camera;
using UnityEngine;
namespace QuaraVel.Patches;

/// <summary>
///     Injects build-mode free-fly before native <see cref="GameCamera.UpdateCamera" /> runs.
///     Zoom sensitivity is restored and the final flight pose applied in postfixes.
/// </summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
public static class GameCameraPatches {
    /// <summary>
    /// Highest priority, so the skip decision comes before other prefixes. __state carries the zoom
    /// sensitivity that the postfix restores.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPriority(Priority.VeryHigh)]
    static bool UpdateCameraPrefix(float dt, GameCamera __instance, out float __state) {
        return BuildCameraController.InterceptCameraUpdate(dt, __instance, out __state);
    }

    [HarmonyPostfix]
    static void UpdateCameraPostfix(GameCamera __instance, float __state) {
        BuildCameraController.RestoreZoomSensitivity(__instance, __state);
    }

    // Re-apply fly pose as the final camera write.
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    static void UpdateCameraFlightPostfix(GameCamera __instance) {
        // Priority.Last makes this the final postfix, so its pose is the one left on the camera.
        BuildCameraController.ApplyFlightPose(__instance);
    }
}
