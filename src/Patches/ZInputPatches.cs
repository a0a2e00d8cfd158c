using HarmonyLib;
using QuaraVel.Core.Input;

namespace QuaraVel.Patches;

/// <summary>
///     Hooks the native ZInput update passes so the gamepad chord layer can refresh its state and
///     suppress the base buttons it owns.
/// </summary>
[HarmonyPatch(typeof(ZInput))]
public static class ZInputPatches {
    /// <summary>
    /// Chord state refreshes after each native input update, so later reads in the frame see
    /// current values.
    /// </summary>
    [HarmonyPatch(nameof(ZInput.InternalUpdate))]
    [HarmonyPostfix]
    static void InternalUpdatePostfix() {
        GamepadChordLayer.OnInputUpdated();
    }

    /// <summary>
    /// Base buttons are suppressed after the fixed-step pass has written them.
    /// </summary>
    [HarmonyPatch(nameof(ZInput.InternalUpdateFixed))]
    [HarmonyPostfix]
    static void InternalUpdateFixedPostfix() {
        GamepadChordLayer.SuppressBaseButtons();
    }
}
