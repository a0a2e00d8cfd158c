using System;
using System.Collections.Generic;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Visuals.Grid;

/// <summary>
/// Geometry strategy for the quasi-infinite alignment grid. Every concrete builder shares the
/// radial-faded plane layout computed here: region sizing, line enumeration and classification,
/// and the circular vignette. A subclass only contributes the geometry it emits per line segment,
/// which is why the two presentations differ solely in their primitive and topology rather than
/// in behaviour.
/// </summary>
internal abstract class GridMeshBuilder
{
    /// <summary>
    /// The fraction of the grid radius that stays fully opaque before the radial fade begins. The
    /// fade therefore occupies the outer third of the footprint, giving the grid a soft edge
    /// instead of ending abruptly at a ring.
    /// </summary>
    private const float InnerFadeFraction = 0.65f;

    /// <summary>
    /// The maximum spacing, in metres, between the terrain samples that trace each grid line. Keeping
    /// this small lets a line follow uneven ground.
    /// </summary>
    private const float MaxTerrainSampleSpacing = 1f;

    /// <summary>
    /// The number of segments used for each of the two fade-band runs of a flat line that crosses
    /// the fully opaque inner circle.
    /// </summary>
    private const int FlatFadeSegments = 6;

    /// <summary>
    /// The number of segments used for a flat line that lies wholly within the fade band.
    /// </summary>
    private const int FlatOuterChordSegments = 8;

    /// <summary>
    /// The number of grid cells between major lines.
    /// </summary>
    private const int MajorLineInterval = 4;

    /// <summary>
    /// The accumulated mesh vertices for the grid currently being built. Shared by both builders
    /// because they describe the same grid; only the topology recorded alongside them differs.
    /// </summary>
    private readonly List<Vector3> _vertices = new(capacity: 2048);

    /// <summary>
    /// The vertex colours paired one-to-one with <see cref="_vertices"/>. Colour rides on the mesh
    /// so every line batches into a single draw regardless of how many colours the grid uses.
    /// </summary>
    private readonly List<Color32> _colors = new(capacity: 2048);

    /// <summary>
    /// Samples the ground heights that terrain-following lines are laid on.
    /// </summary>
    private readonly GridTerrainSampler _terrainSampler = new();

    /// <summary>
    /// Gets the indices into the accumulated vertex list that make up the grid's lines.
    /// </summary>
    protected List<int> Indices { get; } = new(capacity: 4096);

    /// <summary>
    /// Gets the presentation style, which chooses the emitted primitive.
    /// </summary>
    public abstract GridStyle Style { get; }

    /// <summary>
    /// Gets the topology the indices are uploaded with.
    /// </summary>
    protected abstract MeshTopology Topology { get; }

    /// <summary>
    /// Gets whether the last build produced anything to draw.
    /// </summary>
    public bool HasGeometry => Indices.Count > 0;

    /// <summary>
    /// Creates the builder for the requested style.
    /// </summary>
    /// <param name="style">The style to create a builder for.</param>
    /// <returns>A new builder for the requested style.</returns>
    public static GridMeshBuilder Create(GridStyle style) => style switch
    {
        GridStyle.Ribbon => new RibbonGridMeshBuilder(),
        _ => new WireframeGridMeshBuilder(),
    };

    /// <summary>
    /// Rebuilds the mesh behind the planning footprint for the supplied build spec.
    /// </summary>
    /// <param name="mesh">The mesh to overwrite.</param>
    /// <param name="buildSpec">The build spec describing the grid to produce.</param>
    public void RebuildPlaneMesh(Mesh mesh, in GridBuildSpec buildSpec)
    {
        // Clearing keeps the lists' capacity, so repeated builds reuse their storage.
        _vertices.Clear();
        _colors.Clear();
        Indices.Clear();

        EmitPlaneLines(buildSpec);
        // The sampled heights only cover this build's focus and reach. Once they are released
        // here, the next build must prepare the sampler again before any terrain point is emitted.
        _terrainSampler.Clear();

        // Clearing first also drops the previous index buffer. A smaller vertex list is then never
        // paired with old indices past its end, and an empty build leaves an empty mesh rather
        // than the last grid.
        mesh.Clear();
        // With no vertices nothing is uploaded. Indices are then empty too, so HasGeometry reports
        // false.
        if (_vertices.Count > 0)
        {
            mesh.SetVertices(_vertices);
            mesh.SetColors(_colors);
            mesh.SetIndices(Indices, Topology, submesh: 0, calculateBounds: true);
            mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Converts a line point expressed in grid-plane coordinates into a position in the grid's own
    /// local space. The grid's rotated arrangement is applied later by the caller, so this shared
    /// mapping lives in one place instead of being repeated by every line-drawing method.
    /// </summary>
    /// <param name="line">The line the point belongs to.</param>
    /// <param name="deltaParallel">The offset along the line.</param>
    /// <param name="sideOffset">The offset across the line.</param>
    /// <param name="height">The height above the grid's own plane.</param>
    /// <returns>The point in grid-local space.</returns>
    protected static Vector3 LocalPoint(in GridLine line, float deltaParallel, float sideOffset, float height)
    {
        // LocalPerpendicular already includes the focus-cell offset, so the side offset widens the
        // line around its true position.
        float local = line.LocalPerpendicular + sideOffset;
        float parallel = line.CenterParallel + deltaParallel;

        // A line along Z varies in Z, so its perpendicular coordinate is X; a line along X is the
        // reverse.
        return line.AlongZ
            ? new Vector3(local, height, parallel)
            : new Vector3(parallel, height, local);
    }

    /// <summary>
    /// Converts a line point expressed in grid-plane coordinates into a world-space position,
    /// applying the grid's rotated arrangement. This is the form the terrain sampler wants, since
    /// it needs the world position to ask the terrain for its height.
    /// </summary>
    /// <param name="buildSpec">The build spec carrying the grid's arrangement.</param>
    /// <param name="line">The line the point belongs to.</param>
    /// <param name="deltaParallel">The offset along the line.</param>
    /// <param name="sideOffset">The offset across the line.</param>
    /// <returns>The point in world space.</returns>
    protected static Vector3 WorldPoint(
        in GridBuildSpec buildSpec,
        in GridLine line,
        float deltaParallel,
        float sideOffset)
        => buildSpec.Origin + (buildSpec.Rotation * LocalPoint(line, deltaParallel, sideOffset, 0f));

    /// <summary>
    /// Gives a subclass a chance to record per-build state before any line is emitted. Subclasses
    /// that need no such state should leave this alone.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    protected virtual void OnBuildStarted(in GridMeshContext context)
    {
    }

    /// <summary>
    /// Appends one vertex and its colour to the mesh being built.
    /// </summary>
    /// <param name="position">The vertex position.</param>
    /// <param name="color">The vertex colour.</param>
    protected void AddVertex(Vector3 position, Color32 color)
    {
        // Vertices and colours must grow together, because the mesh expects one colour per vertex
        // at the same index.
        _vertices.Add(position);
        _colors.Add(color);
    }

    /// <summary>
    /// Samples the ground height under a world point and lifts it by the configured height offset.
    /// </summary>
    /// <param name="buildSpec">The build spec carrying the grid's origin and height offset.</param>
    /// <param name="worldPoint">The world point to sample under.</param>
    /// <returns>The height at which the grid is drawn at that point.</returns>
    protected float SampleTerrainY(in GridBuildSpec buildSpec, Vector3 worldPoint)
        => _terrainSampler.SampleGroundHeight(worldPoint.x, worldPoint.z, buildSpec.Origin.y) + buildSpec.HeightOffset;

    /// <summary>
    /// Emits one point of a planar (non-following) line. The caller is responsible for the radial
    /// fade; this method only turns the clipped line coordinate into geometry.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="line">The line being emitted.</param>
    /// <param name="deltaParallel">The offset along the line.</param>
    /// <param name="color">The already-faded vertex colour.</param>
    protected abstract void AddFlatPoint(
        in GridMeshContext context,
        in GridLine line,
        float deltaParallel,
        Color32 color);

    /// <summary>
    /// Emits one sample of a terrain-following line. <c>sampleOffset</c> is the whole number of
    /// samples from the line's midpoint, so the presentation owns both the position along the line
    /// and how its height is taken.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="line">The line being emitted.</param>
    /// <param name="sampleOffset">The signed number of samples from the line's midpoint.</param>
    /// <param name="color">The already-faded vertex colour.</param>
    protected abstract void AddTerrainPoint(
        in GridMeshContext context,
        in GridLine line,
        int sampleOffset,
        Color32 color);

    /// <summary>
    /// Emits the index pattern that joins an emitted run of points, beginning at
    /// <paramref name="firstVertex"/> and spanning <paramref name="segmentCount"/> segments.
    /// </summary>
    /// <param name="firstVertex">The first vertex of the emitted run.</param>
    /// <param name="segmentCount">The number of segments the run represents.</param>
    protected abstract void AddSegments(int firstVertex, int segmentCount);

    /// <summary>
    /// Populates the mesh behind the planning footprint. Both the grid lines and the circular
    /// opacity taper are emitted here, so the whole footprint reads as one mesh.
    /// </summary>
    /// <param name="buildSpec">The build spec describing the grid to produce.</param>
    private void EmitPlaneLines(in GridBuildSpec buildSpec)
    {
        GridMeshContext context = new(buildSpec);

        if (buildSpec.FollowTerrain)
        {
            // The sampler is prepared before OnBuildStarted and before any line, so every terrain
            // point can be read from it.
            _terrainSampler.Prepare(buildSpec.FocusWorldPosition, context.SampleReach);
        }

        OnBuildStarted(context);

        // Minor first, then major, then origin, so the stronger grid lines reliably sit above the
        // thinner ones when they cross.
        EmitLineClass(context, GridLineClass.Minor);
        EmitLineClass(context, GridLineClass.Major);
        EmitLineClass(context, GridLineClass.Origin);
    }

    /// <summary>
    /// Emits every line of the supplied class across the grid, in both directions.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="lineClass">The class of line to emit.</param>
    private void EmitLineClass(in GridMeshContext context, GridLineClass lineClass)
    {
        for (int lineOffset = -context.HalfLineCount; lineOffset <= context.HalfLineCount; lineOffset++)
        {
            // The offset is measured from the focus cell, which is the centre of the faded circle,
            // not from the world anchor.
            float deltaPerpendicular = lineOffset * context.BuildSpec.Step;
            // Lines at or beyond the radius are dropped, including one exactly tangent to the rim.
            // This keeps RadiusSquared minus the squared offset positive for the square roots in
            // EmitTerrainLine and EmitFlatLine. For radius 10 and step 2, offsets -5..5 are
            // visited, and ±5 (10 m) are skipped.
            if (deltaPerpendicular * deltaPerpendicular >= context.RadiusSquared)
            {
                continue;
            }

            // Every class pass walks all offsets, and EmitGridLine discards lines of other
            // classes. Across the three passes, each line is emitted exactly once.
            EmitGridLine(context, lineClass, alongZ: true, lineOffset, deltaPerpendicular);
            EmitGridLine(context, lineClass, alongZ: false, lineOffset, deltaPerpendicular);
        }
    }

    /// <summary>
    /// Emits one line of the grid.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="lineClass">The class of line to emit.</param>
    /// <param name="alongZ">Whether the line runs along the grid's Z axis; otherwise along X.</param>
    /// <param name="lineOffset">The line's offset in grid cells from the focus cell.</param>
    /// <param name="deltaPerpendicular">The line's offset from the grid centre.</param>
    private void EmitGridLine(
        in GridMeshContext context,
        GridLineClass lineClass,
        bool alongZ,
        int lineOffset,
        float deltaPerpendicular)
    {
        ref readonly GridBuildSpec buildSpec = ref context.BuildSpec;

        // The line's absolute cell across its own direction decides the class, so the lines a class
        // selects stay fixed in the world as the focus cell moves.
        int acrossCell = (alongZ ? buildSpec.FocusCellX : buildSpec.FocusCellZ) + lineOffset;
        if (ResolveLineClass(acrossCell) != lineClass)
        {
            return;
        }

        // HalfWidth is half the configured total width for this line's class.
        GridLine line = new(
            AlongZ: alongZ,
            lineOffset,
            deltaPerpendicular,
            LocalPerpendicular: (alongZ ? context.CenterLocalX : context.CenterLocalZ) + deltaPerpendicular,
            CenterParallel: alongZ ? context.CenterLocalZ : context.CenterLocalX,
            Color: ResolveLineColor(buildSpec.BaseColor, lineClass),
            HalfWidth: 0.5f * ResolveLineWidth(buildSpec.LineWidths, lineClass));

        if (buildSpec.FollowTerrain)
        {
            EmitTerrainLine(context, line);
        }
        else
        {
            EmitFlatLine(context, line);
        }
    }

    /// <summary>
    /// Emits a line that conforms to the ground, sampling its height at fixed spacing across the
    /// grid's footprint.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="line">The line being emitted.</param>
    private void EmitTerrainLine(in GridMeshContext context, in GridLine line)
    {
        // Trim the line to the circular footprint, then sample along the surviving chord at fixed
        // spacing, so the sample count scales with the line's actual length rather than its full
        // extent -- a tangent line grazing the rim carries only a handful of samples.
        float deltaPerpendicularSquared = line.DeltaPerpendicular * line.DeltaPerpendicular;
        // The half count is capped at MaxHalfSamples so every sampleOffset stays inside the
        // terrain sampler's prepared span. It is never below 1, so a rim-grazing line still gets a
        // segment on each side. For radius 10, sample step 1 and an offset of 6, sqrt(100 - 36) =
        // 8, which gives 17 samples and 16 segments.
        int halfSampleCount = Mathf.Min(
            context.MaxHalfSamples,
            Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(context.RadiusSquared - deltaPerpendicularSquared) / context.SampleStep)));

        // The first index is captured before emitting. AddSegments then addresses this run within
        // the vertex list shared by every line.
        int firstVertex = _vertices.Count;
        for (int sampleIndex = -halfSampleCount; sampleIndex <= halfSampleCount; sampleIndex++)
        {
            // Samples run to the chord end or just past it, and the fade returns zero alpha at and
            // beyond the radius. The line therefore vanishes exactly at the rim.
            Color32 vertexColor = ApplyRadialFade(context, line.Color, line.DeltaPerpendicular, sampleIndex * context.SampleStep);
            AddTerrainPoint(context, line, sampleIndex, vertexColor);
        }

        // There are 2 × halfSampleCount + 1 vertices, joined by 2 × halfSampleCount segments.
        AddSegments(firstVertex, segmentCount: 2 * halfSampleCount);
    }

    /// <summary>
    /// Emits a line at the grid's own horizontal plane, clipping it to the circular footprint.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="line">The line being emitted.</param>
    private void EmitFlatLine(in GridMeshContext context, in GridLine line)
    {
        float deltaPerpendicularSquared = line.DeltaPerpendicular * line.DeltaPerpendicular;
        // The chord ends lie exactly on the rim, where the fade gives zero alpha.
        float chordSemiLength = Mathf.Sqrt(context.RadiusSquared - deltaPerpendicularSquared);
        int firstVertex = _vertices.Count;

        // This test is strict. A line exactly on the inner radius would get a zero inner chord, so
        // it takes the single-run path instead.
        if (deltaPerpendicularSquared < context.InnerRadiusSquared)
        {
            // Two fade-band runs either side of the opaque inner circle, joined across it by a
            // single segment, so the index pattern stays one contiguous walk.
            float innerChordSemiLength = Mathf.Sqrt(context.InnerRadiusSquared - deltaPerpendicularSquared);

            AddFlatPoints(context, line, -chordSemiLength, -innerChordSemiLength, FlatFadeSegments);
            AddFlatPoints(context, line, innerChordSemiLength, chordSemiLength, FlatFadeSegments);
            // Seven points per run give 14 vertices and 13 segments. The middle segment joins the
            // point at -innerChordSemiLength to the one at +innerChordSemiLength. Both ends lie on
            // the inner circle and keep the full line colour, so that long span needs no
            // intermediate points.
            AddSegments(firstVertex, segmentCount: 2 * FlatFadeSegments + 1);

            return;
        }

        // Fully inside the fade band, so the whole chord carries the single fade there.
        AddFlatPoints(context, line, -chordSemiLength, chordSemiLength, FlatOuterChordSegments);
        AddSegments(firstVertex, segmentCount: FlatOuterChordSegments);
    }

    /// <summary>
    /// Emits a run of equally spaced flat points across the supplied chord, applying the radial
    /// fade at each one. The caller owns the index pattern joining them.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="line">The line being emitted.</param>
    /// <param name="startDelta">The line coordinate at the chord's first end.</param>
    /// <param name="endDelta">The line coordinate at the chord's second end.</param>
    /// <param name="segmentCount">The number of equal segments to split the chord into.</param>
    private void AddFlatPoints(
        in GridMeshContext context,
        in GridLine line,
        float startDelta,
        float endDelta,
        int segmentCount)
    {
        for (int stepIndex = 0; stepIndex <= segmentCount; stepIndex++)
        {
            // The segment count must be above zero. Both callers pass positive constants.
            float deltaParallel = Mathf.Lerp(startDelta, endDelta, (float)stepIndex / segmentCount);
            Color32 vertexColor = ApplyRadialFade(context, line.Color, line.DeltaPerpendicular, deltaParallel);
            AddFlatPoint(context, line, deltaParallel, vertexColor);
        }
    }

    /// <summary>
    /// Classifies a line as origin, major or minor from the whole cell index across its own axis.
    /// The index is absolute from the world anchor, so a line keeps its class as the focus cell
    /// moves and the classes stay locked to the ground.
    /// </summary>
    /// <param name="gridCell">The cell index relative to the world anchor.</param>
    /// <returns>The class of the grid line at that index.</returns>
    private static GridLineClass ResolveLineClass(int gridCell)
    {
        if (gridCell == 0)
        {
            return GridLineClass.Origin;
        }

        // C# keeps the sign of the dividend, so -4 % 4 is 0 and -3 % 4 is -3. Negative cells
        // therefore classify symmetrically: cells -8, -4, 4 and 8 are major, and cell 0 was
        // already taken as origin.
        if (gridCell % MajorLineInterval != 0)
        {
            return GridLineClass.Minor;
        }

        return GridLineClass.Major;
    }

    /// <summary>
    /// Resolves the presentation colour for a line of the supplied class. Origin and major lines
    /// are lifted toward white rather than increased in opacity, so even 1px wireframe lines read
    /// stronger while the floor stays visible.
    /// </summary>
    /// <param name="baseColor">The base grid line colour.</param>
    /// <param name="lineClass">The class of line.</param>
    /// <returns>The colour to use for the line.</returns>
    private static Color ResolveLineColor(Color baseColor, GridLineClass lineClass)
    {
        if (lineClass == GridLineClass.Origin)
        {
            // The origin axis stays only marginally stronger than the major grid lines, so it reads
            // as a reference point.
            Color emphasized = Color.Lerp(baseColor, Color.white, 0.35f);
            // With a base alpha of 0.6, origin lines get 0.69, major lines keep 0.6 and minor
            // lines drop to 0.33.
            emphasized.a = Mathf.Clamp01(baseColor.a * 1.15f);
            return emphasized;
        }

        if (lineClass == GridLineClass.Major)
        {
            Color emphasized = Color.Lerp(baseColor, Color.white, 0.18f);
            emphasized.a = baseColor.a;
            return emphasized;
        }

        Color muted = baseColor;
        muted.a = baseColor.a * 0.55f;
        return muted;
    }

    /// <summary>
    /// Resolves the sweet-spot ribbon width for a line of the supplied class.
    /// </summary>
    private static float ResolveLineWidth(GridLineWidths lineWidths, GridLineClass lineClass) => lineClass switch
    {
        GridLineClass.Origin => lineWidths.Origin,
        GridLineClass.Major => lineWidths.Major,
        _ => lineWidths.Minor,
    };

    /// <summary>
    /// Computes the radial alpha fade for a position, derived from its grid-plane coordinates
    /// rather than raw world space so only the rotated frame's two axes are needed. The line tint
    /// stays constant and only its alpha varies, reaching full transparency at the radius.
    /// </summary>
    /// <param name="context">The metrics of the grid being built.</param>
    /// <param name="lineColor">The source line colour.</param>
    /// <param name="deltaPerpendicular">The offset across the line.</param>
    /// <param name="deltaParallel">The offset along the line.</param>
    /// <returns>The faded vertex colour.</returns>
    private static Color32 ApplyRadialFade(
        in GridMeshContext context,
        Color lineColor,
        float deltaPerpendicular,
        float deltaParallel)
    {
        // Offsets are relative to the focus-cell centre, so this is the squared distance from the
        // circle's centre.
        float distanceSquared = deltaPerpendicular * deltaPerpendicular + deltaParallel * deltaParallel;
        if (distanceSquared <= context.InnerRadiusSquared)
        {
            // Inside the opaque circle the square root is skipped and the colour passes through
            // unchanged.
            return lineColor;
        }

        if (distanceSquared >= context.RadiusSquared)
        {
            lineColor.a = 0f;
            return lineColor;
        }

        float distance = Mathf.Sqrt(distanceSquared);
        // The progress is 1 at the inner radius and 0 at the rim. With radius 10, the inner radius
        // is 6.5; a point at 8.25 gives (10 - 8.25) / 3.5 = 0.5, which smooths to 0.5 and halves
        // the alpha.
        float fadeProgress = (context.BuildSpec.Radius - distance) / (context.BuildSpec.Radius - context.InnerRadius);
        // Smoothstep has zero slope at both ends, so neither the inner radius nor the rim shows as
        // a visible ring.
        float smooth = (fadeProgress * fadeProgress) * (3f - 2f * fadeProgress);
        lineColor.a *= smooth;

        return lineColor;
    }

    /// <summary>
    /// The three line classes, each its own world-fixed cadence rather than layers of one another:
    /// the origin lines land on world cell zero, every fourth line counting outward from them is
    /// major, and the rest are minor.
    /// </summary>
    protected enum GridLineClass
    {
        /// <summary>
        /// The ordinary lines between the major lines, drawn muted.
        /// </summary>
        Minor,

        /// <summary>
        /// Every fourth line from the origin on each axis, reading as brighter.
        /// </summary>
        Major,

        /// <summary>
        /// The x=0 and z=0 lines, drawn as the stronger axis references.
        /// </summary>
        Origin,
    }

    /// <summary>
    /// Describes one line of the grid in the grid's own plane coordinates, so every presentation
    /// works in the same terms before the grid's rotated arrangement is applied.
    /// </summary>
    protected record struct GridLine(
        bool AlongZ,
        int LineOffset,
        float DeltaPerpendicular,
        float LocalPerpendicular,
        float CenterParallel,
        Color Color,
        float HalfWidth);

    /// <summary>
    /// The sweet-spot ribbon widths for each line family, already expressed as a total width.
    /// </summary>
    internal record struct GridLineWidths(
        float Minor,
        float Major,
        float Origin)
    {
        /// <summary>
        /// Gets the widest family, letting the mesh reach the gutter its ribbons lie in.
        /// </summary>
        public readonly float Widest => Mathf.Max(Minor, Mathf.Max(Major, Origin));
    }

    /// <summary>
    /// Describes how one grid mesh build should be carried out.
    /// </summary>
    internal readonly struct GridBuildSpec(
        GridFrame frame,
        GridSurface surface,
        GridStyle style,
        float step,
        float radius,
        float heightOffset,
        Color baseColor,
        GridMeshBuilder.GridLineWidths lineWidths,
        Vector3 origin,
        Quaternion rotation,
        int focusCellX,
        int focusCellZ)
    {
        /// <summary>
        /// Gets the frame policy the arrangement was derived under.
        /// </summary>
        public readonly GridFrame Frame = frame;

        /// <summary>
        /// Gets the surface the grid is laid against.
        /// </summary>
        public readonly GridSurface Surface = surface;

        /// <summary>
        /// Gets the presentation style.
        /// </summary>
        public readonly GridStyle Style = style;

        /// <summary>
        /// Gets the grid step.
        /// </summary>
        public readonly float Step = step;

        /// <summary>
        /// Gets the footprint radius.
        /// </summary>
        public readonly float Radius = radius;

        /// <summary>
        /// Gets the configured height offset above the ground.
        /// </summary>
        public readonly float HeightOffset = heightOffset;

        /// <summary>
        /// Gets the base grid line colour.
        /// </summary>
        public readonly Color BaseColor = baseColor;

        /// <summary>
        /// Gets the sweet-spot ribbon widths for the three line families.
        /// </summary>
        public readonly GridLineWidths LineWidths = lineWidths;

        /// <summary>
        /// Gets the world position of the grid's local origin.
        /// </summary>
        public readonly Vector3 Origin = origin;

        /// <summary>
        /// Gets the rotation of the grid's local space into the world.
        /// </summary>
        public readonly Quaternion Rotation = rotation;

        /// <summary>
        /// Gets the focus cell along the grid's X axis.
        /// </summary>
        public readonly int FocusCellX = focusCellX;

        /// <summary>
        /// Gets the focus cell along the grid's Z axis.
        /// </summary>
        public readonly int FocusCellZ = focusCellZ;

        /// <summary>
        /// Gets whether the lines conform to the ground.
        /// </summary>
        public bool FollowTerrain => Surface == GridSurface.Terrain;

        /// <summary>
        /// Gets the world position of the focus cell, around which the ground is sampled.
        /// </summary>
        public Vector3 FocusWorldPosition => Origin
            + (Rotation * new Vector3(FocusCellX * Step, 0f, FocusCellZ * Step));
    }

    /// <summary>
    /// Carries the spacing and radius metrics for one grid mesh build, expressed in the grid's own
    /// local plane so a rotated grid introduces no extra trigonometry.
    /// </summary>
    protected readonly struct GridMeshContext
    {
        public readonly GridBuildSpec BuildSpec;

        public readonly int HalfLineCount;

        /// <summary>
        /// Gets the number of samples spanning one grid step.
        /// </summary>
        public readonly int SubdivisionsPerCell;

        /// <summary>
        /// Gets the distance in metres between consecutive samples along a terrain line.
        /// </summary>
        public readonly float SampleStep;

        /// <summary>
        /// Gets the positive distance from a line's midpoint to the furthest sample along it: the
        /// grid radius plus one sample to stay continuous past the rim, plus half the widest line's
        /// width so a ribbon line's outer extent reaches the edge of this footprint.
        /// </summary>
        public readonly float SampleReach;

        public readonly float CenterLocalX;

        public readonly float CenterLocalZ;

        public readonly float RadiusSquared;

        public readonly float InnerRadius;

        public readonly float InnerRadiusSquared;

        /// <summary>
        /// Gets the largest half-extent, in samples, any terrain line can reach: whichever is greater
        /// of the grid lines' reach or the footprint's radius. Zero when the grid does not follow
        /// the terrain.
        /// </summary>
        public readonly int MaxHalfSamples;

        /// <summary>
        /// Gets the number of samples spanning the full width of a terrain line, always odd so it
        /// has a true centre sample.
        /// </summary>
        public readonly int GridSide;

        public GridMeshContext(in GridBuildSpec buildSpec)
        {
            BuildSpec = buildSpec;
            // For radius 10 and step 2.5 this gives 4 lines each side of the centre. It never goes
            // below 1, so even a radius smaller than one step still visits the centre line and its
            // neighbours.
            HalfLineCount = Mathf.Max(1, Mathf.CeilToInt(buildSpec.Radius / buildSpec.Step));
            // The per-cell count is rounded, not capped. A 2 m step gives two samples per cell at
            // 1 m, but a 1.4 m step rounds to one and samples every 1.4 m. A 0.5 m step rounds to
            // 0 and is raised to 1.
            SubdivisionsPerCell = Mathf.Max(1, Mathf.RoundToInt(buildSpec.Step / MaxTerrainSampleSpacing));
            // Dividing the step evenly makes every SubdivisionsPerCell-th sample land on a
            // crossing grid line, so terrain lines bend exactly at the intersections.
            SampleStep = buildSpec.Step / SubdivisionsPerCell;
            // The reach adds one sample past the rim plus half the widest ribbon. For radius 10, a
            // 1 m sample step and a widest width of 0.2, the reach is 11.1 m.
            SampleReach = buildSpec.Radius + SampleStep + (0.5f * buildSpec.LineWidths.Widest);
            CenterLocalX = buildSpec.FocusCellX * buildSpec.Step;
            CenterLocalZ = buildSpec.FocusCellZ * buildSpec.Step;
            RadiusSquared = buildSpec.Radius * buildSpec.Radius;
            InnerRadius = buildSpec.Radius * InnerFadeFraction;
            InnerRadiusSquared = InnerRadius * InnerRadius;

            if (buildSpec.FollowTerrain)
            {
                // This bounds the chord half-length in samples, since sqrt(R² - d²) / SampleStep
                // never exceeds R / SampleStep. For radius 10 and step 2, both terms give 10, so
                // GridSide is 21.
                MaxHalfSamples = Mathf.Max(
                    HalfLineCount * SubdivisionsPerCell,
                    Mathf.CeilToInt(buildSpec.Radius / SampleStep));
                GridSide = (2 * MaxHalfSamples) + 1;
            }
            else
            {
                // Flat grids never reach EmitTerrainLine, so these limits are unused there.
                MaxHalfSamples = 0;
                GridSide = 0;
            }
        }
    }
}
