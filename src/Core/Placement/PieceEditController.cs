/*
 * Lets the local player pick up a placed building piece, move and rotate it in place, then commit
 * or cancel the change. TryTogglePieceEdit runs a chain of checks, locks any containers on the
 * piece and enters the edit state through BuildStateManager; UpdateEditMode then poses the piece
 * from the rotation and translation engines and validates it on each call. CommitEdit copies the
 * piece's ZDO into a new ZDO at the new pose, spawns a new object from it, destroys the old one
 * and refreshes structural support, while CancelEdit unlocks the containers and leaves the edit.
 * Every exit path ends in ResetEditTransform, which clears the static container flag set at entry
 * and restores the rotation saved then.
 */
using QuaraVel.Configuration;
using QuaraVel.Utilities;
using QuaraVel.Core.Input;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.State;
using QuaraVel.Core.Translation;
using QuaraVel.Core.UI;
using QuaraVel.Core.Validation;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.Placement;

public static class PieceEditController
{
    /// <summary>
    /// Limits the overlap query in RecalculatePieceSupport to colliders on the "piece" layer.
    /// </summary>
    private static readonly int PieceLayerMask = LayerMask.GetMask("piece");
    /// <summary>
    /// Fixed size: OverlapSphereNonAlloc fills at most 128 colliders, and any further hits are
    /// ignored.
    /// </summary>
    private static readonly Collider[] SupportColliderBuffer = new Collider[128];
    /// <summary>
    /// Reused list for GetComponentsInChildren; every path that fills it clears it again before
    /// returning.
    /// </summary>
    private static readonly List<Container> ContainerBuffer = new(4);

    /// <summary>
    /// Set only after TryLockPieceContainers succeeds; CommitEdit uses it to zero the copied in-use
    /// flag, and CancelEdit uses it to decide whether to unlock.
    /// </summary>
    private static bool _editedPieceHasContainers;

    /// <summary>
    /// While an in-place edit is active, pushes both sleep deadlines half a second past the current
    /// time and resets the index to 0, so repeated calls keep moving the deadline forward.
    /// </summary>
    public static void DeferWearNTearIfEditing(WearNTearUpdater updater)
    {
        if (ModConfig.General.EnableMod.Value && BuildStateManager.EditState == PlacementEditState.InPlaceEdit)
        {
            updater.m_sleepUntil = updater.m_sleepUntilNext = Time.time + 0.5f;
            updater.m_index = 0;
        }
    }

    /// <summary>
    /// Works as a toggle: a call made during an active edit commits it instead of starting a new
    /// one.
    /// </summary>
    public static void TryTogglePieceEdit(Player player)
    {
        if (BuildStateManager.EditState == PlacementEditState.InPlaceEdit)
        {
            CommitEdit();
            return;
        }

        Piece piece = BuildReachService.GetAimedPiece(player, true);
        if (!piece)
        {
            Plugin.LogDebug("[PieceEditController] Edit rejected: no piece targeted in aim raycast.");
            HudMessageUtils.ShowTopLeft("Aim at a placed piece to edit.");
            return;
        }

        string prefabName = Utils.GetPrefabName(piece.gameObject);
        if (!piece.m_canBeRemoved)
        {
            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEditController] Edit rejected: '{prefabName}' has m_canBeRemoved=false.");
            }
            HudMessageUtils.ShowTopLeft("This piece cannot be edited.");
            return;
        }
        // The aimed piece must appear by prefab name in the build table of the currently equipped
        // tool.
        if (!IsPieceInEquippedTool(player.m_buildPieces, prefabName))
        {
            string displayName = PieceUtils.GetDisplayName(piece);
            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEditController] Edit rejected: '{displayName}' not available in active build table.");
            }
            HudMessageUtils.ShowTopLeft($"'{displayName}' is not in the equipped tool's build menu.");
            return;
        }

        Vector3 pieceWorldPosition = piece.transform.position;
        if (Location.IsInsideNoBuildLocation(pieceWorldPosition))
        {
            HudMessageUtils.ShowCenter("$msg_nobuildzone");
            return;
        }
        if (!PrivateArea.CheckAccess(pieceWorldPosition, 0f, true, false))
        {
            HudMessageUtils.ShowCenter("$msg_privatezone");
            return;
        }
        if (!player.CheckCanRemovePiece(piece))
        {
            return;
        }
        // Passes pieces that CanBeRemoved allows, plus non-removable ones holding a private
        // container the player can access.
        if (!CanEditPiece(piece, player))
        {
            HudMessageUtils.ShowCenter("$msg_cantremovenow");
            return;
        }

        ZNetView netView = piece.m_nview;
        if (!netView || !netView.IsValid())
        {
            if (ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[PieceEditController] Edit rejected: '{prefabName}' has invalid ZNetView.");
            }
            HudMessageUtils.ShowTopLeft("This piece cannot be edited.");
            return;
        }
        // Containers are locked before any edit state is entered, so a failed lock leaves nothing
        // to undo.
        if (!TryLockPieceContainers(piece, netView, out bool hasContainers))
        {
            HudMessageUtils.ShowCenter("$msg_inuse");
            return;
        }
        _editedPieceHasContainers = hasContainers;

        // Order matters: metadata is refreshed from the piece, then the placement rotation is
        // saved before being replaced by the piece's own rotation, so ResetEditTransform can
        // restore it later.
        BuildStateManager.EnterPieceEdit(piece);
        PlacementValidator.ApplyEditHighlight(piece, true);
        PieceRotationEngine.RefreshTargetMetadata(piece.gameObject);
        PieceTranslationEngine.ResetOffset();

        PieceRotationEngine.SaveRotation();
        PieceRotationEngine.MatchPieceRotation(piece);

        string pieceDisplayName = PieceUtils.GetDisplayName(piece);

        string commitKey = HudKeybindFormatter.Format(BuildActions.CommitPieceEdit);
        string cancelKey = HudKeybindFormatter.Format(BuildActions.CancelPieceEdit);
        HudMessageUtils.ShowTopLeft($"Editing {pieceDisplayName} ([{commitKey}] Commit | [{cancelKey}] Cancel)");
        if (ModConfig.IsInfoLogging)
        {
            Plugin.LogInfo($"[PieceEditController] Started editing piece '{prefabName}' at position {pieceWorldPosition}.");
        }
    }

    /// <summary>
    /// If the edited piece has been destroyed, the edit is closed; otherwise the piece is posed and
    /// validated again.
    /// </summary>
    public static void UpdateEditMode(Player player)
    {
        Piece editedPiece = BuildStateManager.EditedPiece;
        if (!editedPiece)
        {
            BuildStateManager.ExitPieceEdit(placedSuccessfully: false);
            ResetEditTransform();
            return;
        }

        Transform trans = editedPiece.transform;
        // Rotation is resolved first because position resolution depends on the target rotation.
        Quaternion targetRotation = PieceRotationEngine.ResolveTargetRotation(trans.rotation);
        Vector3 targetPosition = PieceTranslationEngine.ResolveTargetPosition(editedPiece, trans.position, targetRotation);
        PieceUtils.SetPoseIfChanged(trans, targetPosition, targetRotation);
        PlacementValidator.ValidateEditedPiece(player, editedPiece, flashGuardStone: false);
    }

    public static void CommitEdit()
    {
        Piece editedPiece = BuildStateManager.EditedPiece;
        if (!editedPiece)
        {
            BuildStateManager.ExitPieceEdit(placedSuccessfully: false);
            ResetEditTransform();
            return;
        }

        Vector3 pieceWorldPosition = editedPiece.transform.position;
        Quaternion pieceWorldRotation = editedPiece.transform.rotation;
        string prefabName = Utils.GetPrefabName(editedPiece.gameObject);
        Player localPlayer = Player.m_localPlayer;
        // Returning here leaves the edit active, so the player can try to commit again.
        if (!localPlayer.CheckCanRemovePiece(editedPiece))
        {
            return;
        }

        // Only the commit path passes flashGuardStone: true; the per-update validation passes
        // false.
        Player.PlacementStatus status = PlacementValidator.ValidateEditedPiece(localPlayer, editedPiece, flashGuardStone: true);
        if (status != Player.PlacementStatus.Valid)
        {
            // Outside the active loaded zone, the generic zone text replaces the status-specific
            // message.
            HudMessageUtils.ShowCenter(PlacementValidator.IsInsideActiveLoadedZone(pieceWorldPosition)
                ? PlacementValidator.GetStatusMessage(status)
                : "Outside active world zone");
            if (ModConfig.IsInfoLogging)
            {
                Plugin.LogInfo($"[PieceEditController] Commit rejected on '{prefabName}': status is {status}.");
            }
            return;
        }

        ZNetView oldNetView = editedPiece.m_nview;
        if (!oldNetView || !oldNetView.IsValid() || !ZNetScene.instance)
        {
            BuildStateManager.ExitPieceEdit(placedSuccessfully: false);
            ResetEditTransform();
            return;
        }
        ZDO oldZdo = oldNetView.GetZDO();
        // A prefab hash of 0 gives nothing to recreate; the edit stays active and the original
        // piece is kept.
        int prefabHash = oldZdo.GetPrefab();
        if (prefabHash == 0)
        {
            HudMessageUtils.ShowTopLeft("This piece cannot be edited.");
            return;
        }

        // Read before the old object is destroyed; RecalculatePieceSupport uses it to clear
        // neighbours around the old spot.
        Vector3 previousPosition = BuildStateManager.EditedPieceOriginalPosition;
        GameObject oldObject = editedPiece.gameObject;
        bool hadLockedContainers = _editedPieceHasContainers;
        // Ownership of the old ZDO is taken so the local client can destroy it after the copy
        // succeeds.
        if (!oldNetView.IsOwner())
        {
            oldNetView.ClaimOwnership();
        }

        ZDO newZdo = null;
        GameObject newObject = null;
        try
        {
            // The old ZDO's data is serialized into a package, and a new ZDO with the same prefab
            // is created at the edited position. The package is rewound to 0 before deserializing,
            // because writing left the read position at the end. Position and rotation are then
            // set again explicitly, over the copied values.
            ZPackage package = new();
            oldZdo.Serialize(package);
            newZdo = ZDOMan.instance.CreateNewZDO(pieceWorldPosition, prefabHash);
            package.SetPos(0);
            newZdo.Deserialize(package);
            newZdo.SetPosition(pieceWorldPosition);
            newZdo.SetRotation(pieceWorldRotation);
            // The copied data still carries the in-use value 1 written at entry, so it is reset to
            // keep the new containers from staying locked.
            if (hadLockedContainers)
            {
                newZdo.Set(ZDOVars.s_inUse, 0);
            }
            // A copied revision of 0 is raised to 1.
            if (newZdo.DataRevision == 0U)
            {
                newZdo.IncreaseDataRevision();
            }
            newObject = ZNetScene.instance.CreateObject(newZdo);
        }
        catch (Exception ex)
        {
            // These static fields are reset so a throw partway through object creation cannot
            // leave them set for the next ZNetView created.
            ZNetView.m_initZDO = null;
            ZNetView.m_useInitZDO = false;
            Plugin.Log.LogError($"[PieceEditController] Failed to copy ZDO for '{prefabName}': {ex}");
        }

        // On failure the old piece is left untouched: any spawned instance is destroyed, or else
        // the bare new ZDO is. The edit stays active.
        if (!newObject)
        {
            if (newZdo != null)
            {
                ZNetView createdView = ZNetScene.instance.FindInstance(newZdo);
                if (createdView)
                {
                    ZNetScene.instance.Destroy(createdView.gameObject);
                }
                else
                {
                    ZDOMan.instance.DestroyZDO(newZdo);
                }
            }
            HudMessageUtils.ShowTopLeft("Could not save piece edit; kept original piece.");
            return;
        }

        // The old object is destroyed only after the new one exists; deactivating it hides it in
        // the same frame.
        ZNetScene.instance.Destroy(oldObject);
        oldObject.SetActive(false);
        ZDOID characterId = localPlayer.GetZDOID();
        // Support is recalculated and the place effect is played on the new piece; the build
        // effect plays at the player's position if a right-hand item is equipped.
        if (newObject.TryGetComponent(out Piece newPiece))
        {
            RecalculatePieceSupport(newPiece, previousPosition);
            newPiece.m_placeEffect.Create(pieceWorldPosition, pieceWorldRotation, newObject.transform, 1F, -1, characterId);
        }

        ItemDrop.ItemData equippedItem = localPlayer.GetRightItem();
        equippedItem?.m_shared.m_buildEffect.Create(localPlayer.transform.position, Quaternion.identity, null, 1F, -1, characterId);

        BuildStateManager.ExitPieceEdit(placedSuccessfully: true);
        ResetEditTransform();
        HudMessageUtils.ShowTopLeft("Piece edit saved.");

        if (ModConfig.IsInfoLogging)
        {
            Plugin.LogInfo($"[PieceEditController] Committed edit on piece '{prefabName}' at position {pieceWorldPosition}.");
        }
    }

    /// <summary>
    /// Unlocks containers only if the entry lock actually took place, then clears the
    /// invalid-placement highlight before leaving the edit.
    /// </summary>
    public static void CancelEdit()
    {
        Piece editedPiece = BuildStateManager.EditedPiece;
        if (editedPiece)
        {
            if (_editedPieceHasContainers)
            {
                UnlockPieceContainers(editedPiece);
            }
            editedPiece.SetInvalidPlacementHeightlight(false);
        }
        BuildStateManager.ExitPieceEdit(placedSuccessfully: false);
        ResetEditTransform();
        Physics.SyncTransforms(); // commit the post-cancel transform to the physics engine
        HudMessageUtils.ShowTopLeft("Piece edit canceled.");
        Plugin.LogInfo("[PieceEditController] Canceled piece edit and restored original transform.");
    }

    /// <summary>
    /// Shared by every exit path: clears the container flag, restores the rotation saved at entry
    /// and zeroes the translation offset.
    /// </summary>
    private static void ResetEditTransform()
    {
        _editedPieceHasContainers = false;
        PieceRotationEngine.RestoreSavedRotation();
        PieceTranslationEngine.ResetOffset();

        // After rotation restore, refresh target metadata from the placement ghost
        // so the next placement rotation starts from the ghost's current state.
        Player localPlayer = Player.m_localPlayer;
        if (localPlayer && localPlayer.InPlaceMode())
        {
            PieceRotationEngine.RefreshTargetMetadata(localPlayer.m_placementGhost);
        }
    }

    /// <summary>Checks whether a piece with the given prefab name exists in any slot of the <see cref="PieceTable"/>.</summary>
    private static bool IsPieceInEquippedTool(PieceTable buildPieces, string targetPrefabName)
    {
        // Linear, ordinal, case-sensitive scan; destroyed or null entries in the table are
        // skipped.
        List<GameObject> pieces = buildPieces.m_pieces;
        for (int i = 0; i < pieces.Count; i++)
        {
            GameObject piecePrefab = pieces[i];
            if (piecePrefab && string.Equals(piecePrefab.name, targetPrefabName, StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    /// <remarks>
    /// A piece that cannot normally be removed may still be edited when it holds a private container the player can access.
    /// </remarks>
    private static bool CanEditPiece(Piece piece, Player player)
    {
        if (piece.CanBeRemoved())
        {
            return true;
        }

        // Only the first Container found among the children is checked. It must be private, and
        // the player's ID must pass its access check.
        Container container = piece.GetComponentInChildren<Container>();
        return container && container.m_privacy == Container.PrivacySetting.Private && container.CheckAccess(player.GetPlayerID());
    }

    /// <summary>
    /// Returns true with hasContainers false when there is nothing to lock. Returns false if the
    /// ZDO's in-use value is 1 or any container reports IsInUse. Otherwise marks every container
    /// and the ZDO as in use.
    /// </summary>
    private static bool TryLockPieceContainers(Piece piece, ZNetView netView, out bool hasContainers)
    {
        ContainerBuffer.Clear();
        piece.GetComponentsInChildren(true, ContainerBuffer);
        hasContainers = ContainerBuffer.Count > 0;
        if (!hasContainers)
        {
            return true;
        }

        ZDO zdo = netView.GetZDO();
        if (zdo.GetInt(ZDOVars.s_inUse) == 1)
        {
            ContainerBuffer.Clear();
            return false;
        }
        for (int i = 0; i < ContainerBuffer.Count; i++)
        {
            if (ContainerBuffer[i].IsInUse())
            {
                ContainerBuffer.Clear();
                return false;
            }
        }

        // Ownership is claimed before writing the in-use value to the ZDO.
        if (!netView.IsOwner())
        {
            netView.ClaimOwnership();
        }
        for (int i = 0; i < ContainerBuffer.Count; i++)
        {
            ContainerBuffer[i].m_inUse = true;
        }
        ContainerBuffer.Clear();
        zdo.Set(ZDOVars.s_inUse, 1);
        return true;
    }

    /// <summary>
    /// Undoes TryLockPieceContainers: clears each container's local flag, and writes 0 to the ZDO
    /// only when the view is still valid.
    /// </summary>
    private static void UnlockPieceContainers(Piece piece)
    {
        ContainerBuffer.Clear();
        piece.GetComponentsInChildren(true, ContainerBuffer);
        for (int i = 0; i < ContainerBuffer.Count; i++)
        {
            ContainerBuffer[i].m_inUse = false;
        }
        ContainerBuffer.Clear();

        ZNetView netView = piece.m_nview;
        if (netView && netView.IsValid())
        {
            netView.GetZDO().Set(ZDOVars.s_inUse, 0);
        }
    }

    /// <summary>Refresh <see cref="WearNTear"/>'s cached support values after a piece has settled at its final placement.</summary>
    /// <remarks>
    /// When the piece moved, neighbors around its previous position have their cached support cleared.
    /// </remarks>
    private static void RecalculatePieceSupport(Piece piece, Vector3 previousPosition)
    {
        // Pieces without WearNTear have no support to refresh.
        if (!piece.TryGetComponent(out WearNTear wear))
        {
            return;
        }

        // Syncs transforms first so that OnPlaced and UpdateSupport see the new pose in physics
        // queries.
        Physics.SyncTransforms();
        wear.OnPlaced();
        wear.UpdateSupport();

        // Runs only when the piece moved: neighbours within 4 units of the old position, excluding
        // the piece itself, have their cached support cleared.
        if (previousPosition != piece.transform.position)
        {
            int count = Physics.OverlapSphereNonAlloc(previousPosition, 4f, SupportColliderBuffer, PieceLayerMask);
            for (int i = 0; i < count; i++)
            {
                WearNTear neighbor = SupportColliderBuffer[i].GetComponentInParent<WearNTear>();
                if (neighbor && neighbor != wear)
                {
                    neighbor.ClearCachedSupport();
                }
            }
            // Clears only the slots filled by this query, so the buffer keeps no collider
            // references.
            Array.Clear(SupportColliderBuffer, 0, count);
        }

        // Only the owner applies wear immediately, and only when the piece lacks support at its
        // new position.
        if (wear.m_nview && wear.m_nview.IsValid() && wear.m_nview.IsOwner() && !wear.HaveSupport())
        {
            wear.UpdateWear(Time.time);
        }
    }
}
