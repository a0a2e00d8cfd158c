/*
 * Supplies terrain heights for terrain-following grid meshes. Prepare snapshots, per zone, the
 * non-LOD heightmaps whose centres lie within the grid radius plus a zone half-diagonal of the
 * focus. SampleGroundHeight interpolates the stored vertex heights of the heightmap for the query
 * point's zone. If that fails it falls back to the zone system's ground query, and then to the
 * supplied height. The overlay renderer also calls IsWithinReach to decide whether a changed
 * heightmap touches its current mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.Visuals.Grid
{
    /// <summary>
    ///     Reads terrain height directly from <see cref="Heightmap" /> samples instead of expensive per-cell raycasts.
    /// </summary>
    internal sealed class GridTerrainSampler
    {
        // Covers diagonal travel across an adjacent zone.
        private const float ZoneHalfDiagonal = 45.26f; // sqrt(32^2 + 32^2)

        /// <summary>
        /// One heightmap per zone key; if two qualify for the same zone, the later one in the list
        /// replaces the earlier.
        /// </summary>
        private readonly Dictionary<Vector2s, Heightmap> _heightmapsByZone = new Dictionary<Vector2s, Heightmap>(16);

        public static bool IsWithinReach(Vector3 heightmapCenter, Vector3 focus, float radius)
        {
            // Compares squared distances to avoid a square root. With radius 20 the reach is
            // 65.26, so a heightmap 60 m away in x and z qualifies.
            float reach = radius + ZoneHalfDiagonal;
            float dx = heightmapCenter.x - focus.x;
            float dz = heightmapCenter.z - focus.z;
            return dx * dx + dz * dz <= reach * reach;
        }

        /// <summary>
        ///     Snapshots nearby heightmaps once per overlay rebuild.
        /// </summary>
        public void Prepare(Vector3 focus, float radius)
        {
            // Earlier snapshots are dropped, so heightmaps that have left the area are no longer
            // sampled.
            _heightmapsByZone.Clear();
            List<Heightmap> heightmaps = Heightmap.GetAllHeightmaps();
            for (int i = 0; i < heightmaps.Count; i++)
            {
                Heightmap heightmap = heightmaps[i];
                Vector3 center = heightmap.transform.position;
                // A distant LOD heightmap is coarse and can share a zone with the real one, so it
                // is never sampled.
                if (heightmap.IsDistantLod || !IsWithinReach(center, focus, radius))
                {
                    continue;
                }

                _heightmapsByZone[ZoneSystem.GetZone(center)] = heightmap;
            }
        }

        public void Clear()
        {
            _heightmapsByZone.Clear();
        }

        /// <summary>
        ///     Interpolates the terrain surface between adjacent vertex heights of the snapshotted heightmaps.
        /// </summary>
        public float SampleGroundHeight(float worldX, float worldZ, float fallbackHeight)
        {
            var query = new Vector3(worldX, fallbackHeight, worldZ);
            if (TrySampleHeightmapSurface(query, out float groundHeight))
            {
                return groundHeight;
            }

            // No snapshotted heightmap covers this point: fall back to the game's ground height query.
            if (ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(query, out float queriedHeight))
            {
                return queriedHeight;
            }

            return fallbackHeight;
        }

        private bool TrySampleHeightmapSurface(Vector3 worldPosition, out float groundHeight)
        {
            if (!_heightmapsByZone.TryGetValue(ZoneSystem.GetZone(worldPosition), out Heightmap heightmap))
            {
                groundHeight = 0f;
                return false;
            }

            int width = heightmap.m_width;
            int stride = width + 1;
            List<float> heights = heightmap.m_heights;
            // The heights list must hold (width + 1)² vertices; a zero width or a short list makes
            // sampling fail so the fallbacks are used.
            if (width <= 0 || heights.Count < stride * stride)
            {
                groundHeight = 0f;
                return false;
            }

            Vector3 center = heightmap.transform.position;
            float scale = heightmap.m_scale;
            // Heightmaps are centred on their transform, so grid coordinates are counted from the
            // corner. With width 64 and scale 1, halfExtent is 32, so world x at centre − 32 gives
            // u 0 and the centre gives u 32.
            float halfExtent = width * scale * 0.5f;
            // Clamping lets points slightly outside the heightmap use its edge values.
            float localU = Mathf.Clamp((worldPosition.x - center.x + halfExtent) / scale, 0f, width);
            float localV = Mathf.Clamp((worldPosition.z - center.z + halfExtent) / scale, 0f, width);

            // Capping at width − 1 keeps x0 + 1 inside the row when localU equals width; the
            // fraction then becomes 1 and the far vertex is used.
            int x0 = Mathf.Min(Mathf.FloorToInt(localU), width - 1);
            int z0 = Mathf.Min(Mathf.FloorToInt(localV), width - 1);
            float fracX = localU - x0;
            float fracZ = localV - z0;

            int rowBase = z0 * stride;
            int nextRowBase = rowBase + stride;
            float h00 = heights[rowBase + x0];
            float h10 = heights[rowBase + x0 + 1];
            float h01 = heights[nextRowBase + x0];
            float h11 = heights[nextRowBase + x0 + 1];

            float interpolated;
            // Each cell is split into two triangles along the diagonal from (1,0) to (0,1). For
            // fracX 0.25 and fracZ 0.5 the sum is 0.75, so the lower triangle gives h00 +
            // 0.25·(h10 − h00) + 0.5·(h01 − h00).
            if (fracX + fracZ <= 1f)
            {
                interpolated = h00 + (h10 - h00) * fracX + (h01 - h00) * fracZ;
            }
            else
            {
                interpolated = h11 + (h01 - h11) * (1f - fracX) + (h10 - h11) * (1f - fracZ);
            }

            // Stored heights are relative to the heightmap's own y position.
            groundHeight = center.y + interpolated;
            return true;
        }
    }
}
