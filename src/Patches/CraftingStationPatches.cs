using HarmonyLib;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Validation;
using UnityEngine;

namespace QuaraVel.Patches;

/// <summary>
///     Native <see cref="CraftingStation.HaveBuildStationInRange" /> is called during placement checks.
///     We shift <c>point</c> here so hover and placement resolve the same station range.
/// </summary>
[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.HaveBuildStationInRange))]
public static class CraftingStationPatches {
    /// <summary>
    /// Point is passed by ref, so a rewrite here reaches the original range test.
    /// </summary>
    [HarmonyPrefix]
    private static void HaveBuildStationInRangePrefix(ref Vector3 point) {
        PlacementValidator.OverrideStationRangePoint(ref point);
    }
}
