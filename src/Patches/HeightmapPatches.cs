/*
 * After each native terrain collision mesh rebuild, the affected heightmap is flagged dirty for
 * the grid overlay renderer.
 */
using HarmonyLib;
using QuaraVel.Core.Visuals.Grid;

namespace QuaraVel.Patches;

[HarmonyPatch(typeof(Heightmap), nameof(Heightmap.RebuildCollisionMesh))]
public static class HeightmapPatches {
    [HarmonyPostfix]
    static void RebuildCollisionMeshPostfix(Heightmap __instance) {
        GridOverlayRenderer.MarkTerrainDirty(__instance);
    }
}
