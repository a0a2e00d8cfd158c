/*
 * Turns discrete nudge input into a translation of the object being placed or edited, and resolves
 * the ghost's final position. The current BuildStateManager.EditState decides where a nudge goes:
 * GhostFrozen and InPlaceEdit move stored positions held by BuildStateManager, any other state
 * accumulates into ActiveOffset, which ResolveTargetPosition adds to the raw ghost position. With
 * grid snap active, a nudge becomes a whole-cell step computed by GridAlignmentEngine, and
 * ResolveTargetPosition snaps the resolved position again. AdjustPlacementGhost reads the ghost's
 * current transform, so it acts on whatever position has already been set on it.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Core.Placement;
using UnityEngine;

namespace QuaraVel.Core.Translation
{
    public static class PieceTranslationEngine
    {
        /// <summary>
        /// World-space offset built up only in states other than GhostFrozen and InPlaceEdit.
        /// </summary>
        public static Vector3 ActiveOffset { get; private set; } = Vector3.zero;

        /// <summary>
        /// Clears the offset regardless of edit state and without logging, unlike ResetNudge.
        /// </summary>
        public static void ResetOffset()
        {
            ActiveOffset = Vector3.zero;
        }

        /// <summary>
        /// Resets only the position that nudges change in the current state.
        /// </summary>
        public static void ResetNudge()
        {
            PlacementEditState editState = BuildStateManager.EditState;

            switch (editState)
            {
                case PlacementEditState.GhostFrozen:
                    BuildStateManager.ResetFrozenGhostPosition();
                    break;
                case PlacementEditState.InPlaceEdit:
                    BuildStateManager.ResetEditedPiecePosition();
                    break;
                default:
                    ActiveOffset = Vector3.zero;
                    break;
            }

            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceTranslationEngine] Reset nudge offset in state {editState}.");
            }
        }

        /// <summary>
        /// Each component of rawNudgeSigns multiplies one translation axis; a zero vector or a
        /// missing or inactive target does nothing.
        /// </summary>
        public static void UpdateNudgeInput(Player player, Vector3Int rawNudgeSigns)
        {
            if (rawNudgeSigns == Vector3Int.zero)
            {
                return;
            }

            GameObject targetObject = BuildStateManager.GetActiveTargetObject(player);
            if (!targetObject || !targetObject.activeInHierarchy)
            {
                return;
            }

            Quaternion reference = targetObject.transform.rotation;
            float effectiveStep = BuildStateManager.GetActiveTranslationStep();
            (Vector3 xAxis, Vector3 yAxis, Vector3 zAxis) = BuildFrameBasis.ResolveTranslationAxes(reference);

            // Signs (1, 0, -1) with a 0.5 step give half an x axis minus half a z axis.
            Vector3 nudgeDelta =
                (xAxis * rawNudgeSigns.x +
                 yAxis * rawNudgeSigns.y +
                 zAxis * rawNudgeSigns.z)
                * effectiveStep;

            // The sum can still be zero, for example with a zero step.
            if (nudgeDelta == Vector3.zero)
            {
                return;
            }

            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug(
                    $"[PieceTranslationEngine] Nudge applied: delta={nudgeDelta}, step={effectiveStep:F2}m, preset={BuildStateManager.ActiveStepPreset}.");
            }

            PlacementEditState editState = BuildStateManager.EditState;

            Vector3 translatedDelta = nudgeDelta;

            // With grid snap the free delta is replaced by a one-cell step from the snapped
            // position.
            if (BuildStateManager.IsGridSnapActive && targetObject.TryGetComponent<Piece>(out Piece activePiece))
            {
                Vector3 currentPosition = editState switch
                {
                    PlacementEditState.GhostFrozen => BuildStateManager.FrozenGhostPosition,
                    PlacementEditState.InPlaceEdit => BuildStateManager.EditedPiecePosition,
                    _ => targetObject.transform.position
                };

                (Vector3 steppedPosition, Vector3 quantizedPosition) =
                    GridAlignmentEngine.AlignAndStepPosition(
                        activePiece,
                        currentPosition,
                        reference,
                        nudgeDelta);

                // In the accumulated-offset state the raw position is re-snapped later, so the
                // delta is measured from the snapped position and is a whole-cell move wherever
                // the raw position sits in its cell; for stored positions it is measured from the
                // stored value, so adding it lands on steppedPosition.
                translatedDelta = editState == PlacementEditState.Normal
                    ? steppedPosition - quantizedPosition
                    : steppedPosition - currentPosition;
            }

            ApplyTranslatedPosition(editState, translatedDelta);
        }

        /// <summary>
        /// In GhostFrozen and InPlaceEdit rawPosition is ignored and the stored position is used
        /// instead.
        /// </summary>
        public static Vector3 ResolveTargetPosition(Piece piece, Vector3 rawPosition, Quaternion targetRotation)
        {
            Vector3 preTranslatedPosition = BuildStateManager.EditState switch
            {
                PlacementEditState.GhostFrozen => BuildStateManager.FrozenGhostPosition,
                PlacementEditState.InPlaceEdit => BuildStateManager.EditedPiecePosition,
                _ => rawPosition + ActiveOffset,
            };

            if (!BuildStateManager.IsGridSnapActive)
            {
                return preTranslatedPosition;
            }

            return GridAlignmentEngine.AlignPositionToGrid(
                piece,
                preTranslatedPosition,
                targetRotation);
        }

        /// <summary>
        /// A ghost without a Piece component is left untouched, and the transform is written only
        /// when the position changes.
        /// </summary>
        public static void AdjustPlacementGhost(GameObject placementGhost)
        {
            if (!placementGhost.TryGetComponent<Piece>(out Piece piece))
            {
                return;
            }

            Vector3 rawPosition = placementGhost.transform.position;
            Vector3 targetPosition = ResolveTargetPosition(piece, rawPosition, placementGhost.transform.rotation);
            if (targetPosition != rawPosition)
            {
                placementGhost.transform.position = targetPosition;
            }
        }

        /// <summary>
        /// Sends the delta to the same target that ResetNudge clears for each state.
        /// </summary>
        private static void ApplyTranslatedPosition(PlacementEditState editState, Vector3 delta)
        {
            switch (editState)
            {
                case PlacementEditState.GhostFrozen:
                    BuildStateManager.TranslateFrozenGhost(delta);
                    break;
                case PlacementEditState.InPlaceEdit:
                    BuildStateManager.TranslateEditedPiece(delta);
                    break;
                default:
                    ActiveOffset += delta;
                    break;
            }
        }
    }
}
