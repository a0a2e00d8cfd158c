/*
 * Builds the ribbon grid style. Each sample point along a grid line becomes two vertices, offset
 * by the line's half width to either side, and consecutive pairs are joined into quads of two
 * triangles. Flat points are emitted in grid-local space at the spec's height offset. Terrain
 * points are emitted in world space, with each edge vertex sampled from the terrain separately.
 */
using UnityEngine;

namespace QuaraVel.Core.Visuals.Grid
{
    internal sealed class RibbonGridMeshBuilder : GridMeshBuilder
    {
        public override Configuration.GridStyle Style => Configuration.GridStyle.Ribbon;

        // Ribbons emit two edge vertices per sample and two triangles per segment.
        protected override MeshTopology Topology => MeshTopology.Triangles;

        protected override void AddFlatPoint(in GridMeshContext context, in GridLine line,
                                             float deltaParallel, Color32 color)
        {
            float height = context.BuildSpec.HeightOffset;
            // The minus-side vertex always comes first and the plus side second; AddSegments
            // relies on this even/odd order.
            AddVertex(LocalPoint(in line, deltaParallel, -line.HalfWidth, height), color);
            AddVertex(LocalPoint(in line, deltaParallel, line.HalfWidth, height), color);
        }

        protected override void AddTerrainPoint(in GridMeshContext context, in GridLine line,
                                                int sampleOffset, Color32 color)
        {
            float deltaParallel = sampleOffset * context.SampleStep;
            // Each edge is sampled on its own so the ribbon tilts with slopes across its width;
            // unlike the wireframe builder, these samples are not cached.
            AddTerrainEdgeVertex(in context.BuildSpec, in line, deltaParallel, -line.HalfWidth, color);
            AddTerrainEdgeVertex(in context.BuildSpec, in line, deltaParallel, line.HalfWidth, color);
        }

        protected override void AddSegments(int firstVertex, int segmentCount)
        {
            for (int segment = 0; segment < segmentCount; segment++)
            {
                // With firstVertex 10 and segment 1: current 12, currentEnd 13, next 14, nextEnd
                // 15, giving triangles (12,13,15) and (12,15,14). N segments consume N + 1 vertex
                // pairs.
                int current = firstVertex + segment * 2;
                int currentEnd = current + 1;
                int next = current + 2;
                int nextEnd = current + 3;
                Indices.Add(current); Indices.Add(currentEnd); Indices.Add(nextEnd);
                Indices.Add(current); Indices.Add(nextEnd); Indices.Add(next);
            }
        }

        private void AddTerrainEdgeVertex(in GridBuildSpec buildSpec, in GridLine line,
                                          float deltaParallel, float sideOffset, Color32 color)
        {
            Vector3 point = WorldPoint(in buildSpec, in line, deltaParallel, sideOffset);
            point.y = SampleTerrainY(in buildSpec, point);
            AddVertex(point, color);
        }
    }
}
