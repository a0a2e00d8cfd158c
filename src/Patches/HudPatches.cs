/*
 * Hooks two Hud methods: after Awake the HUD manager attaches its elements, and after every
 * crosshair update it refreshes the native piece health bar.
 */
using HarmonyLib;
using QuaraVel.Core.UI;

namespace QuaraVel.Patches;

[HarmonyPatch(typeof(Hud))]
public static class HudPatches {
    [HarmonyPatch(nameof(Hud.Awake))]
    [HarmonyPostfix]
    static void AwakePostfix(Hud __instance) {
        HudManager.AttachToHud(__instance);
    }

    [HarmonyPatch(nameof(Hud.UpdateCrosshair))]
    [HarmonyPostfix]
    static void UpdateCrosshairPostfix(Hud __instance) {
        HudManager.UpdateNativePieceHealthBar(__instance);
    }
}
