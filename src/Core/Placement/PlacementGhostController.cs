using System;
using QuaraVel.Configuration;
using QuaraVel.Core.Camera;
using QuaraVel.Core.Input;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.State;
using QuaraVel.Core.Translation;
using QuaraVel.Core.UI.Radial;
using QuaraVel.Core.Validation;
using QuaraVel.Core.Visuals.Gizmo;
using QuaraVel.Core.Visuals.Grid;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Placement
{
    /// <summary>
    /// Orchestrates placement-mode state transitions for precision building. Rotation, offset, ghost-freeze,
    /// and validation logic live in dedicated collaborators; this controller wires their lifecycles together,
    /// gates vanilla hotkeys per <see cref="PlacementEditState"/>, and owns the boundaries where those subsystems
    /// interact with placement inputs.
    /// </summary>
    public static class PlacementGhostController
    {
        /// <summary>
        /// <see cref="Player.m_buildPieces"/> instance id of the last-known palette. Used to detect palette switches that
        /// should cancel an in-progress edit. A sentinel of 0 means "unknown", so a transition from an unknown palette
        /// adopts the new palette without cancelling the edit.
        /// </summary>
        private static int _activePieceTableInstanceId;

        /// <summary>
        /// Prefab instance id of the build-piece selection prefab as of the most recent
        /// <see cref="BeforeSetupPlacementGhost"/> entry. Used to detect genuine new build choices and reset the translation
        /// offset. Dedicated field prevents confusion with the ghost instance from <see cref="Player.m_placementGhost"/>.
        /// </summary>
        private static int _lastSelectedPrefabInstanceId;

        /// <summary>
        /// Subscribes to built-in setting events for runtime include/exclude changes. Call once at
        /// plugin startup, after all configuration entries have been initialized.
        /// </summary>
        public static void Initialize()
        {
            // Unsubscribing first keeps handlers from stacking if Initialize runs more than once.
            // Removing a handler that was never added does nothing for C# events.
            Cleanup();

            // All four settings route to the same handler, which resets the whole build session,
            // so flipping any one of them drops an active edit or freeze.
            ModConfig.General.EnableMod.SettingChanged += OnFeatureAvailabilityChanged;
            ModConfig.General.EnablePrecision.SettingChanged += OnFeatureAvailabilityChanged;
            ModConfig.General.EnableBuildCamera.SettingChanged += OnFeatureAvailabilityChanged;
            ModConfig.General.EnableGrid.SettingChanged += OnFeatureAvailabilityChanged;
        }

        /// <summary>
        /// Unsubscribes from built-in setting events and clears session state. Call once on plugin destruction.
        /// </summary>
        public static void Cleanup()
        {
            // Zero is the unknown sentinel for both ids, so the next palette or prefab seen is
            // adopted without cancelling an edit or resetting the offset.
            _activePieceTableInstanceId = 0;
            _lastSelectedPrefabInstanceId = 0;

            ModConfig.General.EnableMod.SettingChanged -= OnFeatureAvailabilityChanged;
            ModConfig.General.EnablePrecision.SettingChanged -= OnFeatureAvailabilityChanged;
            ModConfig.General.EnableBuildCamera.SettingChanged -= OnFeatureAvailabilityChanged;
            ModConfig.General.EnableGrid.SettingChanged -= OnFeatureAvailabilityChanged;
        }

        /// <summary>
        /// Resets all transient build state before a new hammer session. Ends the current hammer session,
        /// restores precision mode to its configured default, resets build settings, and resets
        /// every rotator.
        /// </summary>
        public static void ResetBuildSession()
        {
            // Ending the session first cancels any in-place edit and detaches the marker before
            // the precision flag and rotators are reset.
            EndHammerSession();
            // Precision mode returns to the configured default rather than keeping whatever the
            // last session toggled.
            BuildStateManager.SetPrecisionModeActive(ModConfig.Build.EnablePrecisionModeByDefault.Value);
            BuildStateManager.ResetBuildSettings();
            PieceRotationEngine.ResetAllRotators();
        }

        /// <summary>
        /// Actor entry point: resets build settings, rotators, and the translation nudge, then reports the reset on the HUD.
        /// </summary>
        public static void ResetBuildSettings()
        {
            BuildStateManager.ResetBuildSettings();
            PieceRotationEngine.ResetAllRotators();
            PieceTranslationEngine.ResetNudge();
            HudMessageUtils.ShowTopLeft("Build settings reset");
        }

        /// <summary>
        /// Lifecycle hook called when the local player is confirmed ready. Starts a new build session and ensures
        /// the gizmo controller exists for the player.
        /// </summary>
        /// <param name="player">The newly confirmed local player instance.</param>
        public static void OnLocalPlayerReady(Player player)
        {
            ResetBuildSession();
            GizmoRendering.EnsureController(player);
        }

        /// <summary>
        /// Lifecycle hook called when a player instance is destroyed (logout, death). Clears session state if the destroyed
        /// player is the local player to prevent dangling references.
        /// </summary>
        /// <param name="player">The player being destroyed.</param>
        public static void OnPlayerDestroyed(Player player)
        {
            // Only destruction of the local player resets the shared static state; other players
            // being destroyed leaves the local session alone.
            if (ReferenceEquals(player, Player.m_localPlayer))
            {
                ResetBuildSession();
            }
        }

        /// <summary>
        /// Tracks hammer-session lifecycle from within the <see cref="Player.InPlaceMode"/> override. Updates state when
        /// hammer activation changes and cancels in-progress edits when the build piece palette switches out from under an
        /// active edit. Returns early for non-local players. Must be called before overrides that depend on hammer-session
        /// state because activation cancels active edits whose ghosts those overrides suppress.
        /// </summary>
        public static void UpdateSessionLifecycle(Player player)
        {
            if (!ModConfig.General.EnableMod.Value || (player != Player.m_localPlayer))
            {
                return;
            }

            // Being dead, teleporting or out of place mode all end the hammer session, while build
            // settings are kept.
            if ((player.IsDead() || player.IsTeleporting()) || !player.InPlaceMode())
            {
                // The guard makes the end-of-session work and the log entry run once per exit, not
                // on every frame spent outside place mode.
                if (BuildStateManager.IsHammerSessionActive)
                {
                    EndHammerSession();
                    QuaraVel.Plugin.LogDebug("[PlacementGhostController] Hammer exited: build session ended, build settings kept.");
                }

                return;
            }

            // Stays 0 when there is no palette.
            int paletteInstanceId = 0;

            if (player.m_buildPieces)
                paletteInstanceId = player.m_buildPieces.GetInstanceID();

            // Cancels only on a switch between two known palettes. For example, ids 0 -> 512 adopt
            // 512, 512 -> 768 cancels the edit, and 512 -> 512 does nothing. Losing the palette
            // (512 -> 0) also cancels, because only the stored id is tested against 0.
            if ((BuildStateManager.EditState == PlacementEditState.InPlaceEdit) && (_activePieceTableInstanceId != 0) && (paletteInstanceId != _activePieceTableInstanceId))
            {
                PieceEditController.CancelEdit();
            }

            // Stored after the comparison so the next call compares against this call's palette.
            _activePieceTableInstanceId = paletteInstanceId;

            // Set on every call in place mode; only the exit branch above ends the session.
            BuildStateManager.SetHammerSessionActive(true);
        }

        /// <summary>
        /// Custom keybind handler for precision mode toggles. Delegates state encapsulation and cross-subsystem
        /// transition validation to <see cref="BuildStateManager"/> and <see cref="PlacementGhostController"/> (this class).
        /// </summary>
        public static void TogglePrecisionMode(Player player)
        {
            // Leaving precision mode ends any ghost freeze first.
            if (BuildStateManager.IsPrecisionModeActive && (BuildStateManager.EditState == PlacementEditState.GhostFrozen))
            {
                UnfreezeGhost();
            }

            BuildStateManager.TogglePrecisionMode();

            if (BuildStateManager.IsPrecisionModeActive)
            {
                // Adopt any pending native scroll rotation.
                PieceRotationEngine.SyncFromNativeScrollIfDirty(player);
            }
            else
            {
                // Leaving precision mode drops the nudge, so placement resumes from the unadjusted
                // ghost position.
                PieceTranslationEngine.ResetOffset();
            }
        }

        /// <summary>
        /// Toggles the frozen-ghost state. When entering freeze, captures the current ghost's pose, adopts its rotation in
        /// every rotator, clears the translation offset, and attaches the placement marker to the ghost.
        /// </summary>
        public static void ToggleGhostFreeze(Player player)
        {
            // A second press while frozen always unfreezes, before the edit and ghost checks below
            // apply.
            if (BuildStateManager.EditState == PlacementEditState.GhostFrozen)
            {
                UnfreezeGhost();
                return;
            }

            // Never freeze during an in-place edit or without a placement ghost.
            if ((BuildStateManager.EditState == PlacementEditState.InPlaceEdit) || !player.m_placementGhost)
            {
                QuaraVel.Plugin.LogDebug("[PlacementGhostController] ToggleGhostFreeze rejected: in edit mode or no active placement ghost.");
                return;
            }

            GameObject ghost = player.m_placementGhost;
            // Read before the offset is cleared below, and both stored positions come from it. For
            // example, live (10, 2, 5) with offset (0, 0.5, 0) stores (10, 2, 5) and (10, 1.5, 5).
            Vector3 livePosition = ghost.transform.position;
            // The second position excludes the active precision offset.
            BuildStateManager.EnterGhostFreeze(livePosition, livePosition - PieceTranslationEngine.ActiveOffset);
            // Rotators adopt the ghost's current rotation, so later rotate inputs continue from
            // the frozen pose.
            PieceRotationEngine.SetAllRotators(ghost.transform.rotation);
            // The offset is part of the frozen pose now; clear it.
            PieceTranslationEngine.ResetOffset();
            AttachPlacementMarker(player, ghost.transform);

            if (ModConfig.IsDebugLogging)
            {
                QuaraVel.Plugin.LogDebug($"[PlacementGhostController] Ghost frozen at position {BuildStateManager.FrozenGhostPosition}.");
            }

            HudMessageUtils.ShowTopLeft("Freeze Ghost: ON");
        }

        /// <summary>
        /// Unfreezes the ghost: exits freeze mode, clears the translation offset, and detaches the construction marker
        /// back to world space.
        /// </summary>
        public static void UnfreezeGhost()
        {
            // When ExitGhostFreeze reports no exit, the offset, marker and HUD message are left
            // untouched, so calls from OnPiecePlaced and other paths outside a freeze do nothing.
            if (!BuildStateManager.ExitGhostFreeze())
                return;

            // Clear offsets left over from the frozen session.
            PieceTranslationEngine.ResetOffset();
            // Uses the local player because this method takes no player, and DetachPlacementMarker
            // accepts a null one.
            DetachPlacementMarker(Player.m_localPlayer);

            QuaraVel.Plugin.LogDebug("[PlacementGhostController] Ghost unfrozen.");
            HudMessageUtils.ShowTopLeft("Freeze Ghost: OFF");
        }

        /// <summary>
        /// Toggles world-space reference grid visibility: ensures a <see cref="GridOverlayRenderer"/> exists, then
        /// toggles visibility via <see cref="BuildStateManager.ToggleGridOverlayVisibility"/>.
        /// </summary>
        public static void ToggleGridOverlay(Player player)
        {
            // The renderer is created on demand, so the first toggle has something to show.
            GridOverlayRenderer.EnsureRenderer(player);
            BuildStateManager.ToggleGridOverlayVisibility();
        }

        /// <summary>
        /// Toggles the local grid frame: anchors a new local grid on the piece currently aimed at, or releases the
        /// existing local grid when already active.
        /// </summary>
        public static void ToggleLocalGrid(Player player)
        {
            // Pressing again while a local grid is anchored releases it without needing a target.
            if (BuildStateManager.ActiveGridFrame == GridFrame.Local)
            {
                BuildStateManager.ClearLocalGrid();
                return;
            }

            Piece? aimedPiece = BuildReachService.GetAimedPiece(player, false);
            if (!aimedPiece)
            {
                QuaraVel.Plugin.LogDebug("[PlacementGhostController] ToggleLocalGrid rejected: no piece targeted in aim raycast.");
                HudMessageUtils.ShowTopLeft("Aim at a placed piece to anchor Local Grid.");
                return;
            }

            string displayName = PieceUtils.GetDisplayName(aimedPiece);
            string prefabName = Utils.GetPrefabName(aimedPiece!.gameObject);

            // Only the Y euler angle is passed, so any pitch or roll of the anchor piece is
            // ignored.
            BuildStateManager.AnchorLocalGrid(
                origin: aimedPiece!.transform.position,
                yawDegrees: aimedPiece.transform.eulerAngles.y,
                pieceDisplayName: displayName,
                prefabName: prefabName);
        }

        /// <summary>
        /// Suppresses vanilla placement input while an in-place edit is active
        /// (<see cref="PlacementEditState.InPlaceEdit"/>), while the gamepad build chord is held, or while the build
        /// radial menu is open.
        /// </summary>
        public static void SuppressPlacementInput(ref bool takeInput)
        {
            if (!ModConfig.General.EnableMod.Value)
            {
                return;
            }

            // Only ever sets takeInput to false; otherwise the caller's value is left unchanged.
            if ((BuildStateManager.EditState == PlacementEditState.InPlaceEdit) || GamepadChordLayer.IsHeld || BuildRadialMenu.IsOpen)
                takeInput = false;
        }

        /// <summary>
        /// Captures the active placement ghost before <see cref="Player.UpdatePlacement"/> runs, since vanilla code may
        /// deactivate it during the call. Returns the ghost only when it was active at capture time, otherwise null.
        /// </summary>
        public static GameObject? CaptureActiveGhost(Player player)
        {
            if (!ModConfig.General.EnableMod.Value || !player.m_placementGhost || !player.m_placementGhost.activeSelf)
            {
                return null;
            }

            return player.m_placementGhost;
        }

        /// <summary>
        /// Reactivates the placement ghost after <see cref="Player.UpdatePlacement"/> when the ghost captured active before
        /// the call is still the current ghost but was deactivated, and the player remains alive in place mode outside an in-place edit.
        /// </summary>
        public static void RestoreGhostAfterUpdatePlacement(Player player, GameObject? activeGhostBefore, bool runOriginal)
        {
            // Nothing is restored when runOriginal is false, when no active ghost was captured,
            // when the player has left place mode or died, or during an in-place edit, so a hide
            // on exit or for the edit stays in effect.
            if (!runOriginal || !activeGhostBefore || !player.InPlaceMode() || player.IsDead()
                || (BuildStateManager.EditState == PlacementEditState.InPlaceEdit))
            {
                return;
            }

            GameObject? currentGhost = player.m_placementGhost;

            // The identity check keeps a ghost created during the call from being forced visible;
            // only the ghost that was active before the call and is merely hidden now is turned
            // back on.
            if (currentGhost && (currentGhost == activeGhostBefore) && !currentGhost.activeSelf)
            {
                currentGhost.SetActive(true);
            }
        }

        /// <summary>
        /// Resets the translation offset when the build piece palette selection is about to change to a different index.
        /// </summary>
        public static void OnSelectedPieceChanging(Player player, Vector2Int pieceIndex)
        {
            if (!ModConfig.General.EnableMod.Value || !player.m_buildPieces)
                return;

            // Re-selecting the same index keeps the offset.
            if (player.m_buildPieces.GetSelectedIndex() != pieceIndex)
            {
                PieceTranslationEngine.ResetOffset();
            }
        }

        /// <summary>
        /// Unfreezes the ghost after a successful piece placement.
        /// </summary>
        public static void OnPiecePlaced()
        {
            if (ModConfig.General.EnableMod.Value)
            {
                UnfreezeGhost();
            }
        }

        /// <summary>
        /// Post-invocation patch logic for <see cref="Player.TryPlacePiece"/>. Displays HUD feedback when placement is
        /// rejected and the ghost lies outside the active loaded zone.
        /// </summary>
        public static void OnTryPlacePieceCompleted(Player player, bool placed)
        {
            // Failed placements inside the loaded zone get no message here.
            if (!placed && !PlacementValidator.IsInsideActiveLoadedZone(player.m_placementGhost.transform.position))
            {
                HudMessageUtils.ShowCenter("Outside active world zone");
            }
        }

        /// <summary>
        /// Pre-processing for <see cref="Player.SetupPlacementGhost"/>. Detaches the placement marker from the current
        /// ghost and resets translation when a genuine <see cref="Player.m_buildPieces"/> selection change is detected.
        /// </summary>
        public static void BeforeSetupPlacementGhost(Player player)
        {
            if (!ModConfig.General.EnableMod.Value)
                return;

            // Detached before vanilla rebuilds the ghost, so the shared marker is not left
            // parented to the ghost being replaced.
            DetachPlacementMarker(player);

            // Stays 0 when there is no palette or no selected prefab.
            int selectedPrefabInstanceId = 0;
            if (player.m_buildPieces)
            {
                GameObject? selectedPrefab = player.m_buildPieces.GetSelectedPrefab();
                if (selectedPrefab)
                    selectedPrefabInstanceId = selectedPrefab.GetInstanceID();
            }

            if (_lastSelectedPrefabInstanceId != selectedPrefabInstanceId)
            {
                // For example, 0 -> A after a session start keeps the offset, A -> B resets it,
                // and A -> 0 also resets it because the prior selection was known.
                bool wasPriorSelection = _lastSelectedPrefabInstanceId != 0;
                _lastSelectedPrefabInstanceId = selectedPrefabInstanceId;

                if (wasPriorSelection)
                {
                    // Only a real prefab change resets the offset; the first selection keeps it.
                    PieceTranslationEngine.ResetOffset();
                }
            }
        }

        /// <summary>
        /// Post-processing for <see cref="Player.SetupPlacementGhost"/>. Refreshes rotation target metadata outside
        /// in-place edits and, when the ghost is frozen, applies the frozen transform and re-attaches the placement marker
        /// unless the piece is ground-bound.
        /// </summary>
        public static void AfterSetupPlacementGhost(Player player)
        {
            if (!ModConfig.General.EnableMod.Value)
                return;

            GameObject? ghost = player.m_placementGhost;
            // Leave rotation metadata untouched during an in-place edit.
            if (BuildStateManager.EditState != PlacementEditState.InPlaceEdit)
                PieceRotationEngine.RefreshTargetMetadata(ghost);

            // Runs after the metadata refresh above, so ApplyFrozenGhostTransform resolves
            // rotation with metadata for the new ghost.
            if ((BuildStateManager.EditState == PlacementEditState.GhostFrozen) && ghost)
            {
                ApplyFrozenGhostTransform(ghost);

                // Ground-bound pieces keep the marker unattached.
                if (!(ghost.TryGetComponent(out Piece p)
                    && (p.m_groundOnly || p.m_groundPiece || p.m_cultivatedGroundOnly)))
                {
                    AttachPlacementMarker(player, ghost.transform);
                }
            }
        }

        /// <summary>
        /// Override for <see cref="Player.UpdatePlacement"/>: validates the edited piece while it is being validated,
        /// hides the ghost and marker during an in-place edit, and in freeze mode forces the ghost active, re-applies the
        /// frozen transform, and validates it. Returns <c>true</c> when the caller should proceed with the vanilla flow
        /// and <c>false</c> when the hook handled the frame itself and vanilla should be skipped.
        /// </summary>
        public static bool TryOverridePlacementGhost(Player player, bool flashGuardStone)
        {
            if (!ModConfig.General.EnableMod.Value)
                return true;

            // Validating an edited piece takes precedence over every edit state and always skips
            // vanilla.
            if (PlacementValidator.IsValidatingEditedPiece)
            {
                PlacementValidator.ValidateGhost(player, flashGuardStone);
                return false;
            }

            if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit)
            {
                // Ghost and marker are hidden on every call for as long as the edit lasts.
                if (player.m_placementGhost)
                    player.m_placementGhost.SetActive(false);
                if (player.m_placementMarkerInstance)
                    player.m_placementMarkerInstance.SetActive(false);
                return false;
            }

            if (BuildStateManager.EditState == PlacementEditState.GhostFrozen)
            {
                GameObject? ghost = player.m_placementGhost;

                if (ghost)
                {
                    // Forced active on every call while frozen, then pinned to the frozen pose and
                    // validated.
                    ghost.SetActive(true);
                    ApplyFrozenGhostTransform(ghost);
                    PlacementValidator.ValidateGhost(player, flashGuardStone);
                }

                // Returns false even without a ghost, so vanilla placement stays skipped for the
                // whole freeze.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Per-frame finalization for precision mode, invoked after <see cref="Player.UpdatePlacement"/>. With neither
        /// grid snap nor a translation offset active, only rejects ghosts outside the active zone; otherwise adjusts the
        /// ghost's position and validates it.
        /// </summary>
        public static void ApplyPrecisionGhostOffset(Player player, bool flashGuardStone)
        {
            // Only plain vanilla placement gets the precision pass; frozen and in-edit ghosts are
            // positioned by TryOverridePlacementGhost instead.
            if (!ModConfig.General.EnableMod.Value || (BuildStateManager.EditState != PlacementEditState.Normal) || !player.m_placementGhost || !player.m_placementGhost.activeSelf)
            {
                return;
            }

            // With no snap and a zero offset, the vanilla position is final and only the zone
            // check runs. Unity's Vector3 == is approximate, so an offset shorter than about 1e-5
            // counts as zero.
            if (!BuildStateManager.IsGridSnapActive && PieceTranslationEngine.ActiveOffset == Vector3.zero)
            {
                PlacementValidator.RejectGhostOutsideActiveZone(player);
                return;
            }

            // Adjusted before validation so the check sees the final position.
            PieceTranslationEngine.AdjustPlacementGhost(player.m_placementGhost);

            PlacementValidator.ValidateGhost(player, flashGuardStone);
        }

        /// <summary>
        /// Re-applies the frozen transform to the current ghost after rotation or offset changes push a new value without
        /// triggering <see cref="Player.SetupPlacementGhost"/>.
        /// </summary>
        public static void ReapplyFrozenGhostTransform(Player player)
        {
            if (!ModConfig.General.EnableMod.Value || (BuildStateManager.EditState != PlacementEditState.GhostFrozen))
                return;

            GameObject? ghost = player.m_placementGhost;

            if (ghost)
            {
                ApplyFrozenGhostTransform(ghost);
            }
        }

        /// <summary>
        /// Ends the current hammer session. Cancels in-place edit when active, clears tracked palette and selection ids,
        /// ends the session state, deactivates the build camera, detaches the placement marker, and clears rotation
        /// metadata and translation offset.
        /// </summary>
        private static void EndHammerSession()
        {
            // The edit is cancelled while the session is still active and the palette ids are
            // still set, before the state manager ends the session.
            if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit)
            {
                PieceEditController.CancelEdit();
            }

            // Cleared so the next session adopts its palette and first prefab without cancelling
            // an edit or resetting the offset.
            _activePieceTableInstanceId = 0;
            _lastSelectedPrefabInstanceId = 0;

            BuildStateManager.EndHammerSession();
            BuildCameraController.Deactivate();
            DetachPlacementMarker(Player.m_localPlayer);

            PieceRotationEngine.ClearTargetMetadata();
            PieceTranslationEngine.ResetOffset();
        }

        /// <summary>
        /// Applies the frozen transform to a placement ghost: derives the target rotation, resolves the position from the
        /// piece (or the frozen position when the ghost has no piece), then pushes the pose through
        /// <see cref="PieceUtils.SetPoseIfChanged"/>.
        /// </summary>
        private static void ApplyFrozenGhostTransform(GameObject ghost)
        {
            Transform ghostTransform = ghost.transform;
            // Rotation is resolved first because position resolution takes it as input.
            Quaternion targetRotation = PieceRotationEngine.ResolveTargetRotation(ghostTransform.rotation);

            // A ghost without a Piece falls back to the stored frozen position unchanged.
            Vector3 targetPosition = ghost.TryGetComponent(out Piece piece)
                ? PieceTranslationEngine.ResolveTargetPosition(piece, ghostTransform.position, targetRotation)
                : BuildStateManager.FrozenGhostPosition;

            PieceUtils.SetPoseIfChanged(ghostTransform, targetPosition, targetRotation);
        }

        /// <summary>
        /// Responds to runtime config change: clears session state and updates grid overlay lifecycle.
        /// Called when EnableMod, EnablePrecision, EnableBuildCamera, or EnableGrid change.
        /// </summary>
        private static void OnFeatureAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            // Any availability change discards the current session, including an active edit or
            // freeze.
            ResetBuildSession();

            // The renderer is torn down only when the grid is disabled; enabling it leaves
            // creation to the next toggle.
            if (!ModConfig.General.EnableGrid.Value)
            {
                GridOverlayRenderer.Cleanup();
            }
        }

        /// <summary>
        /// Parents the shared vanilla construction marker to the given transform so the marker follows the target during
        /// frozen moves. Safe when the marker is null.
        /// </summary>
        private static void AttachPlacementMarker(Player player, Transform targetTransform)
        {
            if (player.m_placementMarkerInstance)
            {
                // worldPositionStays true keeps the marker's world pose at the moment of
                // parenting; after that it moves with the ghost.
                player.m_placementMarkerInstance.transform.SetParent(targetTransform, true);
            }
        }

        /// <summary>
        /// Unparents the construction marker back to world space when it currently has a parent. Used by unfreeze,
        /// hammer exit, and ghost setup. Safe when the player, the marker, or its parent is null.
        /// </summary>
        private static void DetachPlacementMarker(Player player)
        {
            if (player && player.m_placementMarkerInstance && player.m_placementMarkerInstance.transform.parent)
            {
                // The world pose is kept on detach too, so the marker stays where the ghost last
                // left it.
                player.m_placementMarkerInstance.transform.SetParent(null, true);
            }
        }
    }
}
