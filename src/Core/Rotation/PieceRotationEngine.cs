/*
 * Keeps one rotation for the placement target in three representations: world Euler angles, a
 * piece-local quaternion, and a corner-roof quaternion carrying the 45° offset. The active one is
 * chosen from roof mode and the rotation frame. Input steps, flips, mirroring, axis resets and
 * matching an existing piece either change the active rotator or set a rotation directly, and then
 * the other rotators are resynchronised so a frame switch starts from the same orientation. The
 * game's own scroll rotation is only flagged, then converted to a yaw by
 * SyncFromNativeScrollIfDirty. Target classification (terrain op, corner roof) is cached by
 * instance ID.
 */
using System;
using QuaraVel.Configuration;
using QuaraVel.Core.Placement;
using QuaraVel.Core.Rotation.Rotators;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Rotation 
{
    /// <summary>
    /// Central orchestration core for piece rotation mathematics.
    /// Maintains the rotator instances, keeps them in sync, and uses lightweight
    /// change detection on the target object to avoid redundant classification.
    /// </summary>
    public static class PieceRotationEngine 
    {
        /// <summary>
        /// GetActiveRotator returns one of these; the others hold the same orientation expressed
        /// for their own frame.
        /// </summary>
        private static readonly WorldEulerRotator EulerRotator = new WorldEulerRotator();
        private static readonly LocalFrameRotator LocalRotator = new LocalFrameRotator();
        private static readonly CornerRoofRotator RoofRotator = new CornerRoofRotator();

        /// <summary>
        /// This is written only by SaveRotation from the world-Euler rotator and read back by
        /// RestoreSavedRotation as a non-roof basis.
        /// </summary>
        private static Quaternion _savedRotation = Quaternion.identity;
        /// <summary>
        /// This is the instance ID of the last classified target; 0 marks that nothing is cached.
        /// </summary>
        private static int _currentTargetInstanceId;
        /// <summary>
        /// Set when the game's own scroll handled rotation input. Every method that pushes a new
        /// rotation into the rotators clears it.
        /// </summary>
        private static bool _dirtyFromNativeScroll;

        public static IRotator GetActiveRotator() 
        {
            // Roof mode takes precedence over the frame setting; otherwise any frame other than
            // Local uses world Euler angles.
            if (BuildStateManager.IsRoofModeEffective) 
            {
                return RoofRotator;
            }

            return BuildStateManager.ActiveRotationFrame != RotationFrame.Local 
                ? EulerRotator 
                : LocalRotator;
        }

        public static (Quaternion Euler, Quaternion Position, Quaternion Roof) ResolveRingBases(Quaternion pieceRotation) 
        {
            Quaternion gizmoBasis = BuildFrameBasis.ResolveGizmoBasis(pieceRotation);
            // For the local and roof rotators, all three bases equal the gizmo basis. With world
            // Euler, angles (30, 90, 15) give a first basis of (30, 90, 0) and a second of (0, 90,
            // 0), so roll is dropped and the second follows yaw only.
            if (GetActiveRotator() != EulerRotator) 
            {
                return (gizmoBasis, gizmoBasis, gizmoBasis);
            }

            Vector3 euler = EulerRotator.GetEulerAngles();
            Quaternion eulerFrame = Quaternion.Euler(euler.x, euler.y, 0f);
            Quaternion positionFrame = Quaternion.Euler(0f, euler.y, 0f);
            
            return (eulerFrame, positionFrame, gizmoBasis);
        }

        public static void UpdatePlacementInput(Player player, int rotationStepSign) 
        {
            if (!TryGetRotatableTarget(player, out GameObject _) || rotationStepSign == 0) 
            {
                return;
            }

            // Outside precision mode in the normal edit state, the input is not applied here. It
            // is only remembered, so that SyncFromNativeScrollIfDirty later reads the game's yaw.
            if (!BuildStateManager.IsPrecisionModeActive && BuildStateManager.EditState == PlacementEditState.Normal) 
            {
                _dirtyFromNativeScroll = true;
                return;
            }

            RotationAxis axes = BuildStateManager.ActiveAxis;
            if (axes == RotationAxis.None) 
            {
                return;
            }

            // The sign sets only the direction and the active step sets the size: a 15° step with
            // sign -1 rotates by -15°.
            float signedStep = BuildStateManager.GetActiveRotationStep() * rotationStepSign;
            IRotator activeRotator = RotateActiveRotator(axes, signedStep);

            if (ModConfig.IsDebugLogging) 
            {
                Plugin.LogDebug($"[PieceRotationEngine] Applied rotation: axis={axes} step={signedStep:+0.0;-0.0} deg (rotator={activeRotator.Name}).");
            }
        }

        public static void OverrideCanRotatePiece(ref bool canRotate) 
        {
            if (ModConfig.General.EnableMod.Value) 
            {
                // This only ever raises the flag. The game's own answer stands when the mod is
                // off, a terrain-op ghost is shown, or neither precision mode nor a non-normal
                // edit state is active.
                if (!BuildStateManager.IsTerrainOpGhostActive && 
                   (BuildStateManager.EditState != PlacementEditState.Normal || BuildStateManager.IsPrecisionModeActive)) 
                {
                    canRotate = true;
                }
            }
        }

        public static Quaternion ResolveTargetRotation(Quaternion nativeRotation) 
        {
            if (!ModConfig.General.EnableMod.Value) 
            {
                return nativeRotation;
            }

            // Refreshing first makes IsTerrainOpTarget describe the current target before it is
            // read.
            RefreshTargetMetadata(BuildStateManager.GetActiveTargetObject(Player.m_localPlayer));

            if (BuildStateManager.IsTerrainOpTarget) 
            {
                return nativeRotation;
            }

            if (BuildStateManager.IsPrecisionModeActive || BuildStateManager.EditState != PlacementEditState.Normal) 
            {
                return ResolveSavedRotation();
            }
            
            return nativeRotation;
        }

        public static Vector3 GetSnappedEulerAngles() 
        {
            // This uses whichever rotator is active, so for the roof rotator the 45° offset is
            // part of the snapped angles.
            return MathUtils.SnapEulerToSaveGrid(GetActiveRotator().GetEulerAngles());
        }

        private static Quaternion ResolveSavedRotation() 
        {
            // The angles are snapped, turned into a quaternion and decomposed back, then snapped
            // again. The result is the snapped orientation expressed in Unity's own Euler
            // decomposition and kept on the save grid.
            Vector3 savedEulerAngles = MathUtils.SnapEulerToSaveGrid(
                Quaternion.Euler(GetSnappedEulerAngles()).eulerAngles
            );

            return Quaternion.Euler(savedEulerAngles);
        }

        public static void SyncFromNativeScrollIfDirty(Player player) 
        {
            if (_dirtyFromNativeScroll) 
            {
                SyncNativeYaw(player);
            }
        }

        public static void SyncNativeYaw(Player player) 
        {
            _dirtyFromNativeScroll = false;
            // The game's yaw is its step size times a step count, for example 22.5° × 3 = 67.5°.
            // The result is synced as a non-roof basis.
            Quaternion targetRotation = Quaternion.Euler(0f, player.m_placeRotationDegrees * player.m_placeRotation, 0f);
            SyncRotatorsFromBasis(targetRotation, isRoofBasis: false);
        }

        public static void SetAllRotators(Quaternion targetRotation) 
        {
            _dirtyFromNativeScroll = false;
            // The input counts as roof-based whenever roof mode is in effect.
            SyncRotatorsFromBasis(targetRotation, BuildStateManager.IsRoofModeEffective);
        }

        public static void MatchPieceRotation(Piece targetPiece) 
        {
            _dirtyFromNativeScroll = false;
            string prefabName = Utils.GetPrefabName(targetPiece.gameObject);
            Quaternion pieceRotation = targetPiece.transform.rotation;

            // A piece's rotation is treated as already carrying the offset only when roof mode is
            // active and the piece is itself a corner roof.
            bool isRoofBasis = BuildStateManager.IsRoofModeActive && 
                               BuildFrameBasis.IsCornerRoofPrefab(prefabName);
            
            SyncRotatorsFromBasis(pieceRotation, isRoofBasis);

            if (ModConfig.IsDebugLogging) 
            {
                Plugin.LogDebug($"[PieceRotationEngine] Matched rotation from piece {prefabName}: {pieceRotation.eulerAngles}");
            }
        }

        public static void ResetAllRotators() 
        {
            _dirtyFromNativeScroll = false;
            
            // Each rotator returns to its own neutral state: identity for world and local, the 45°
            // offset for roof.
            EulerRotator.ResetRotation();
            LocalRotator.ResetRotation();
            RoofRotator.ResetRotation();
            
            if (Player.m_localPlayer) 
            {
                // The game's step counter is cleared too, so a later SyncNativeYaw does not bring
                // the old yaw back.
                Player.m_localPlayer.m_placeRotation = 0;
            }
            
            Plugin.LogDebug("[PieceRotationEngine] Reset all rotators to base orientation and reset base game m_placeRotation to 0.");
        }

        public static void SaveRotation() 
        {
            // The world-Euler rotator is kept free of the roof offset by the sync methods, which
            // is why RestoreSavedRotation syncs this value back as a non-roof basis.
            _savedRotation = EulerRotator.GetRotation();
        }

        public static void RestoreSavedRotation() 
        {
            _dirtyFromNativeScroll = false;
            SyncRotatorsFromBasis(_savedRotation, isRoofBasis: false);
        }

        public static void ResetAxis(RotationAxis axis) 
        {
            IRotator activeRotator = GetActiveRotator();
            // Only the active rotator interprets the reset in its own frame; the others are then
            // copied from its result.
            activeRotator.ResetAxis(axis);

            SyncInactiveRotators(activeRotator);

            if ((axis & RotationAxis.Yaw) != 0 && Player.m_localPlayer) 
            {
                // Clearing the step counter keeps a later SyncNativeYaw from reapplying the old
                // yaw.
                Player.m_localPlayer.m_placeRotation = 0;
            }

            if (ModConfig.IsDebugLogging) 
            {
                Plugin.LogDebug($"[PieceRotationEngine] Reset axis {axis} on {activeRotator.Name} and synced rotators.");
            }
        }

        public static void FlipAxis(Player player, RotationAxis axis) 
        {
            if (!TryGetRotatableTarget(player, out GameObject _)) 
            {
                return;
            }

            // This applies a half turn about each selected axis, through the same path as stepped
            // input, so the other rotators are resynced.
            IRotator activeRotator = RotateActiveRotator(axis, 180f);

            if (ModConfig.IsDebugLogging) 
            {
                Plugin.LogDebug($"[PieceRotationEngine] Flipped axis {axis} 180 deg (rotator={activeRotator.Name}).");
            }
        }

        public static void MirrorRotation(Player player) 
        {
            UnityEngine.Camera activeCamera = CameraUtils.GetActiveCamera();
            if (!activeCamera || !TryGetRotatableTarget(player, out GameObject targetObject)) 
            {
                return;
            }

            Quaternion gridRotation = BuildStateManager.LocalGridRotation;
            Vector3 gridRight = gridRotation * Vector3.right;
            Vector3 gridForward = gridRotation * Vector3.forward;
            
            // Mirror across the grid axis best aligned with the camera's right vector
            Vector3 mirrorNormal = Mathf.Abs(Vector3.Dot(activeCamera.transform.right, gridRight)) >= 
                                   Mathf.Abs(Vector3.Dot(activeCamera.transform.right, gridForward))
                ? gridRight : gridForward;

            Quaternion currentRotation = targetObject.transform.rotation;
            // Corner roofs reflect the piece's right vector instead of forward. Reflecting two
            // vectors and rebuilding the rotation with LookRotation keeps the result a proper
            // rotation, which a single reflection could not be.
            Vector3 referenceAxis = BuildStateManager.IsCornerRoofTarget ? Vector3.right : Vector3.forward;
            
            Vector3 mirroredForward = Vector3.Reflect(currentRotation * referenceAxis, mirrorNormal);
            Vector3 mirroredUp = Vector3.Reflect(currentRotation * Vector3.up, mirrorNormal);
            Quaternion mirroredRotation = Quaternion.LookRotation(mirroredForward, mirroredUp);

            // In roof mode this treats the mirrored rotation as roof-based, like the transform it
            // was read from.
            SetAllRotators(mirroredRotation);

            if (ModConfig.IsDebugLogging) 
            {
                Plugin.LogDebug($"[PieceRotationEngine] Mirrored rotation {currentRotation.eulerAngles} to {mirroredRotation.eulerAngles} across plane normal {mirrorNormal}.");
            }
        }

        private static bool TryGetRotatableTarget(Player player, out GameObject targetObject) 
        {
            targetObject = BuildStateManager.GetActiveTargetObject(player);
            RefreshTargetMetadata(targetObject);

            // Missing or inactive objects are rejected, as are terrain-op targets, whose rotation
            // is left to the game.
            return targetObject && targetObject.activeInHierarchy && !BuildStateManager.IsTerrainOpTarget;
        }

        private static IRotator RotateActiveRotator(RotationAxis axes, float signedStep) 
        {
            IRotator activeRotator = GetActiveRotator();

            // Axes are applied in the order pitch, yaw, roll, each about a unit axis. For the
            // quaternion rotators, this order changes the result when several flags are set.
            if ((axes & RotationAxis.Pitch) != 0) 
            {
                activeRotator.Rotate(Vector3.right, signedStep);
            }

            if ((axes & RotationAxis.Yaw) != 0) 
            {
                activeRotator.Rotate(Vector3.up, signedStep);
            }

            if ((axes & RotationAxis.Roll) != 0) 
            {
                activeRotator.Rotate(Vector3.forward, signedStep);
            }

            SyncInactiveRotators(activeRotator);
            return activeRotator;
        }

        private static void SyncRotatorsFromBasis(Quaternion rotation, bool isRoofBasis) 
        {
            Quaternion normalizedRotation = Quaternion.Normalize(rotation);

            // A roof basis already contains the offset, so it is stripped for the world and local
            // rotators; a plain basis gets the offset added for the roof rotator. For example, a
            // corner roof at yaw 45° gives identity to world and local and yaw 45° to roof.
            if (isRoofBasis) 
            {
                Quaternion axisRotation = Quaternion.Normalize(normalizedRotation * BuildFrameBasis.InverseCornerRoofRotation);
                EulerRotator.SyncFromRotation(axisRotation);
                LocalRotator.SyncFromRotation(axisRotation);
                RoofRotator.SyncFromRotation(normalizedRotation);
            } 
            else 
            {
                EulerRotator.SyncFromRotation(normalizedRotation);
                LocalRotator.SyncFromRotation(normalizedRotation);
                
                Quaternion roofRotation = Quaternion.Normalize(normalizedRotation * BuildFrameBasis.CornerRoofBaseRotation);
                RoofRotator.SyncFromRotation(roofRotation);
            }
        }

        private static void SyncInactiveRotators(IRotator activeRotator) 
        {
            Quaternion updatedRotation = Quaternion.Normalize(activeRotator.GetRotation());

            // This follows the same rule as SyncRotatorsFromBasis, using the active rotator's
            // result as the source and skipping the rotator that produced it.
            if (activeRotator == RoofRotator) 
            {
                Quaternion axisRotation = Quaternion.Normalize(updatedRotation * BuildFrameBasis.InverseCornerRoofRotation);
                EulerRotator.SyncFromRotation(axisRotation);
                LocalRotator.SyncFromRotation(axisRotation);
            } 
            else 
            {
                if (activeRotator != EulerRotator) 
                {
                    EulerRotator.SyncFromRotation(updatedRotation);
                }
                if (activeRotator != LocalRotator) 
                {
                    LocalRotator.SyncFromRotation(updatedRotation);
                }
                
                Quaternion roofRotation = Quaternion.Normalize(updatedRotation * BuildFrameBasis.CornerRoofBaseRotation);
                RoofRotator.SyncFromRotation(roofRotation);
            }
        }

        public static void ClearTargetMetadata() 
        {
            // After this, the next RefreshTargetMetadata classifies from scratch, and the target
            // counts as neither terrain op nor corner roof.
            _currentTargetInstanceId = 0;
            BuildStateManager.SetTargetClassification(false, false);
        }

        public static void RefreshTargetMetadata(GameObject targetObject) 
        {
            if (!targetObject) 
            {
                ClearTargetMetadata();
                return;
            }

            int instanceId = targetObject.GetInstanceID();
            // Classification is cached per object, so the prefab-name lookup and the component
            // check run only when the target changes.
            if (instanceId == _currentTargetInstanceId) 
            {
                return;
            }

            _currentTargetInstanceId = instanceId;
            string prefabName = Utils.GetPrefabName(targetObject);
            
            bool isTerrainOp = targetObject.TryGetComponent<TerrainOp>(out _);
            bool isCornerRoof = BuildFrameBasis.IsCornerRoofPrefab(prefabName);
            
            BuildStateManager.SetTargetClassification(isTerrainOp, isCornerRoof);
        }
    }
}
