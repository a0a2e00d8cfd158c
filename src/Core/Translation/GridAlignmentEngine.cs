/*
 * Snaps piece positions onto a cubic grid whose cell size is BuildStateManager.GridCellSize,
 * either world-aligned or in a local frame with a stored origin and rotation. Both public methods
 * follow the same path: resolve the grid axes, add the offset of the selected manual snap point so
 * that point lands on the grid rather than the pivot, rotate into grid-local space, quantize per
 * axis, rotate back and subtract the offset. AlignAndStepPosition also moves the snapped result
 * one cell in the direction of a movement delta. The shared snap-point list is emptied before
 * every return that follows filling it, so it holds nothing between calls.
 */
using System.Collections.Generic;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Translation
{
    public static class GridAlignmentEngine
    {
        /// <summary>
        /// A local delta component at or below this size counts as no movement on that axis.
        /// </summary>
        private const float AxisDeltaEpsilon = 0.0001f;

        // Coordinates landing within BoundaryEpsilon of a grid line are treated as being
        // ON that line, so repeated halving (snap -> step -> step) stays reversible:
        // floor/ceil alone would round a boundary value away from itself.
        private const float BoundaryEpsilon = 0.001f;

        // Reused per call so the GC does not track a fresh list each frame.
        private static readonly List<Transform> ReusableSnapPoints = new List<Transform>(16);

        /// <summary>
        /// Returns the input untouched while grid snap is off; the vertical coordinate is kept as
        /// is when ExcludeVertical is set.
        /// </summary>
        public static Vector3 AlignPositionToGrid(Piece piece, Vector3 position, Quaternion rotation)
        {
            if (!BuildStateManager.IsGridSnapActive)
            {
                return position;
            }

            GridAxes axes = ResolveGridAxes(piece);
            Vector3 activeSnapOffset = GetActiveSnapOffset(piece, rotation);
            Vector3 targetPosition = position + activeSnapOffset;
            // After rotating by the inverse basis, grid lines sit at multiples of Step along each
            // local axis.
            Vector3 localPosition = Quaternion.Inverse(axes.Basis) * (targetPosition - axes.Origin);

            localPosition.x = MathUtils.SnapScalar(localPosition.x, axes.Step);
            if (!axes.ExcludeVertical)
            {
                localPosition.y = MathUtils.SnapScalar(localPosition.y, axes.Step);
            }
            localPosition.z = MathUtils.SnapScalar(localPosition.z, axes.Step);

            // Subtracting the offset turns the snapped snap-point location back into the pivot
            // position the caller works with.
            return axes.Origin + axes.Basis * localPosition - activeSnapOffset;
        }

        /// <summary>
        /// Returns the stepped position first and the plain snapped position second; unlike
        /// AlignPositionToGrid it does not check whether grid snap is active.
        /// </summary>
        public static (Vector3 steppedPosition, Vector3 snappedPosition) AlignAndStepPosition(
            Piece piece,
            Vector3 currentPosition,
            Quaternion rotation,
            Vector3 worldDelta)
        {
            GridAxes axes = ResolveGridAxes(piece);
            Vector3 activeSnapOffset = GetActiveSnapOffset(piece, rotation);
            Vector3 targetPosition = currentPosition + activeSnapOffset;
            Quaternion inverseBasis = Quaternion.Inverse(axes.Basis);
            Vector3 localPosition = inverseBasis * (targetPosition - axes.Origin);
            Vector3 snappedLocalPosition = new Vector3(
                MathUtils.SnapScalar(localPosition.x, axes.Step),
                axes.ExcludeVertical ? localPosition.y : MathUtils.SnapScalar(localPosition.y, axes.Step),
                MathUtils.SnapScalar(localPosition.z, axes.Step));
            Vector3 adjustedPosition = axes.Origin + axes.Basis * snappedLocalPosition - activeSnapOffset;
            Vector3 localDelta = inverseBasis * worldDelta;
            Vector3 steppedLocalPosition = snappedLocalPosition;
            // An axis steps only if its component is at least half the larger horizontal one:
            // local delta (1, 0, 0.3) gives threshold 0.5, so only x steps, while (1, 0, 0.7)
            // steps both x and z diagonally.
            float stepThreshold = Mathf.Max(Mathf.Abs(localDelta.x), Mathf.Abs(localDelta.z)) * 0.5f;

            // When both horizontal components are near zero no horizontal step is taken.
            if (stepThreshold > AxisDeltaEpsilon)
            {
                if (Mathf.Abs(localDelta.x) >= stepThreshold)
                {
                    steppedLocalPosition.x = StepCoordinate(
                        snappedLocalPosition.x,
                        axes.Step,
                        localDelta.x > 0);
                }

                if (Mathf.Abs(localDelta.z) >= stepThreshold)
                {
                    steppedLocalPosition.z = StepCoordinate(
                        snappedLocalPosition.z,
                        axes.Step,
                        localDelta.z > 0);
                }
            }

            // Vertical movement is decided on its own; when the vertical axis is off the grid the
            // raw y delta is added instead of a whole cell.
            if (Mathf.Abs(localDelta.y) > AxisDeltaEpsilon)
            {
                steppedLocalPosition.y = axes.ExcludeVertical
                    ? snappedLocalPosition.y + localDelta.y
                    : StepCoordinate(snappedLocalPosition.y, axes.Step, localDelta.y > 0);
            }

            return (
                axes.Origin + axes.Basis * steppedLocalPosition - activeSnapOffset,
                adjustedPosition
            );
        }

        // The offset of the currently selected manual snap point. Only a piece that is
        // actually the build ghost can match a selection index, so this returns zero
        // everywhere else without touching the transform hierarchy.
        private static Vector3 GetActiveSnapOffset(Piece piece, Quaternion rotation)
        {
            // Unity's bool conversion treats a missing or destroyed local player as false.
            Player player = Player.m_localPlayer;
            if (!player || piece.gameObject != player.m_placementGhost)
            {
                return Vector3.zero;
            }

            // Tab clears the index without despawning the ghost, so "no selection" must
            // mean zero offset rather than snapping to the first point.
            int snapPointIndex = player.m_manualSnapPoint;
            if (snapPointIndex < 0)
            {
                return Vector3.zero;
            }

            ReusableSnapPoints.Clear();
            piece.GetSnapPoints(ReusableSnapPoints);
            // An index past the piece's snap points gives zero offset, as if nothing were
            // selected.
            if (snapPointIndex >= ReusableSnapPoints.Count)
            {
                ReusableSnapPoints.Clear();
                return Vector3.zero;
            }

            Vector3 localPosition = ReusableSnapPoints[snapPointIndex].localPosition;
            ReusableSnapPoints.Clear();
            // The passed rotation is used rather than the transform's, so the offset matches the
            // orientation being placed.
            return rotation * Vector3.Scale(localPosition, piece.transform.lossyScale);
        }

        /// <summary>
        /// Returns the next grid line strictly beyond value in the given direction. With step 0.5
        /// and value 1.0, positive gives floor(2.001)+1 = 3, so 1.5, and negative gives
        /// ceil(1.999)-1 = 1, so 0.5; with value 1.2, negative gives ceil(2.399)-1 = 2, so 1.0.
        /// </summary>
        private static float StepCoordinate(float value, float step, bool positive)
        {
            if (!positive)
            {
                return (Mathf.Ceil(value / step - BoundaryEpsilon) - 1f) * step;
            }

            return (Mathf.Floor(value / step + BoundaryEpsilon) + 1f) * step;
        }

        private static GridAxes ResolveGridAxes(Piece piece)
        {
            float step = BuildStateManager.GridCellSize;
            // Vertical snapping is skipped when the config option is off or for furniture, ground
            // and water pieces.
            bool excludeVertical = !ModConfig.Build.SnapVerticalToGrid.Value ||
                piece.m_category == Piece.PieceCategory.Furniture ||
                piece.m_groundPiece ||
                piece.m_waterPiece;

            // Every frame other than Local uses the world origin and identity rotation.
            if (BuildStateManager.ActiveGridFrame != GridFrame.Local)
            {
                return new GridAxes(Vector3.zero, Quaternion.identity, step, excludeVertical);
            }

            return new GridAxes(
                BuildStateManager.LocalGridOrigin,
                BuildStateManager.LocalGridRotation,
                step,
                excludeVertical);
        }

        private record struct GridAxes(Vector3 Origin, Quaternion Basis, float Step, bool ExcludeVertical);
    }
}
