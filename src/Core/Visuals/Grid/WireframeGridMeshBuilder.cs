/*
 * Builds the wireframe grid style, emitting one vertex per sample point on each grid line and
 * joining consecutive points into line segments. For terrain-following grids, sampled heights are
 * cached in a grid-sized array keyed by sample coordinates, so a point shared by crossing lines is
 * sampled only once per build. A stamp counter marks which cache entries belong to the current
 * build, so the array never has to be cleared between builds.
 */
using UnityEngine;

namespace QuaraVel.Core.Visuals.Grid
{
    internal sealed class WireframeGridMeshBuilder : GridMeshBuilder
    {
        /// <summary>
        /// Parallel arrays: a height is valid only when its stamp equals _currentSampleStamp.
        /// </summary>
        private float[] _sampleHeights = System.Array.Empty<float>();
        private int[] _sampleStamps = System.Array.Empty<int>();
        private int _currentSampleStamp;

        public override Configuration.GridStyle Style => Configuration.GridStyle.Wireframe;

        // Wireframe emits one vertex per sample point and pairs consecutive points with line indices.
        protected override MeshTopology Topology => MeshTopology.Lines;

        protected override void OnBuildStarted(in GridMeshContext context)
        {
            // Terrain profiles share many grid points between neighboring lines, so sample once per point.
            if (context.BuildSpec.FollowTerrain)
            {
                // One slot per sample point of the square grid, GridSide by GridSide.
                PrepareTerrainSampleCache(context.GridSide * context.GridSide);
            }
        }

        protected override void AddFlatPoint(in GridMeshContext context, in GridLine line,
                                             float deltaParallel, Color32 color)
        {
            AddVertex(LocalPoint(in line, deltaParallel, 0f, context.BuildSpec.HeightOffset), color);
        }

        protected override void AddTerrainPoint(in GridMeshContext context, in GridLine line,
                                                int sampleOffset, Color32 color)
        {
            ref readonly GridBuildSpec buildSpec = ref context.BuildSpec;
            float deltaParallel = sampleOffset * context.SampleStep;
            Vector3 point = WorldPoint(in buildSpec, in line, deltaParallel, 0f);
            // The line offset is converted from cells to sample units, and the swap makes (sampleX,
            // sampleZ) always mean grid X and Z. Crossing lines therefore hit the same cache slot at
            // a shared point.
            int sampleX = line.LineOffset * context.SubdivisionsPerCell;
            int sampleZ = sampleOffset;
            if (!line.AlongZ)
            {
                int temp = sampleX;
                sampleX = sampleZ;
                sampleZ = temp;
            }

            // The offset by MaxHalfSamples maps negative sample coordinates to non-negative
            // indices. With MaxHalfSamples 8 and GridSide 17, sample (−3, 2) becomes (5, 10) and
            // index 5·17 + 10 = 95.
            int gridX = sampleX + context.MaxHalfSamples;
            int gridZ = sampleZ + context.MaxHalfSamples;
            int cacheIndex = gridX * context.GridSide + gridZ;
            point.y = GetOrSampleTerrainY(cacheIndex, in buildSpec, point);
            AddVertex(point, color);
        }

        protected override void AddSegments(int firstVertex, int segmentCount)
        {
            for (int segment = 0; segment < segmentCount; segment++)
            {
                // With firstVertex 20 and three segments, the pairs are (20,21), (21,22) and
                // (22,23), so consecutive segments share endpoints.
                int current = firstVertex + segment;
                Indices.Add(current);
                Indices.Add(current + 1);
            }
        }

        private void PrepareTerrainSampleCache(int requiredCount)
        {
            if (_sampleHeights.Length < requiredCount)
            {
                // The arrays only grow. New arrays start with all stamps at 0, which never equals
                // a stamp that has just been incremented.
                _sampleHeights = new float[requiredCount];
                _sampleStamps = new int[requiredCount];
            }

            // Before the counter would overflow, all stamps are zeroed and counting restarts, so
            // old entries cannot match a reused value.
            if (_currentSampleStamp == int.MaxValue)
            {
                System.Array.Clear(_sampleStamps, 0, _sampleStamps.Length);
                _currentSampleStamp = 0;
            }

            // Each terrain build gets a new stamp, which makes every entry from the previous build
            // stale at once.
            _currentSampleStamp++;
        }

        private float GetOrSampleTerrainY(int cacheIndex, in GridBuildSpec buildSpec, Vector3 worldPoint)
        {
            if (_sampleStamps[cacheIndex] == _currentSampleStamp)
            {
                return _sampleHeights[cacheIndex];
            }

            float height = SampleTerrainY(in buildSpec, worldPoint);
            _sampleStamps[cacheIndex] = _currentSampleStamp;
            _sampleHeights[cacheIndex] = height;
            return height;
        }
    }
}
