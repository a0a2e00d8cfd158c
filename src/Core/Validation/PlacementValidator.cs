/*
 * Reproduces the game's placement rules for a ghost, checking them in a fixed order; the first
 * rule that fails writes its status through SetStatus and ends the check. ValidateGhost runs those
 * rules on the player's current ghost. ValidateEditedPiece puts an edited piece in the player's
 * ghost slot, sets the _isValidatingEditedPiece flag and runs the game's UpdatePlacementGhost,
 * then restores the ghost, the flag and the piece's pose. While that flag is set, SetStatus leaves
 * the ghost colour alone and the no-clipping rule also needs a deeper penetration.
 * OverrideStationRangePoint moves a station range check from the player's position to the targeted
 * piece. The static buffers are shared by every check, so the checks must not run nested or from
 * more than one thread; each query clears the buffers it used when it finishes.
 */
using BepInEx;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.Validation
{
    /// <summary>
    /// Reproduces the game's placement checks for a ghost, and validates pieces being edited through the game's own
    /// placement update.
    /// The rules below follow the game's own order. Keep them in step across game updates.
    /// </summary>
    public static class PlacementValidator
    {
        /// <summary>The message for a ghost outside the active world zone.</summary>
        public const string OutsideActiveZoneMessage = "Outside active world zone";

        /// <summary>
        /// Resolved once from the layer name and compared with the layer of the closest surface hit
        /// to tell water from solid ground.
        /// </summary>
        private static readonly int WaterLayer = LayerMask.NameToLayer("Water");
        /// <summary>
        /// Bitmask of the piece and piece_nonsolid layers, used only by the blocking-pieces overlap
        /// query.
        /// </summary>
        private static readonly int PieceLayerMask = LayerMask.GetMask("piece", "piece_nonsolid");

        // Static buffers, reused by the checks below.
        private static readonly Collider[] OverlapColliderBuffer = new Collider[128];
        /// <summary>
        /// Holds the child colliders of the object under test; IsBlockedByCharacter and
        /// HasInvalidClipping both fill it and clear it, so neither may call the other while it is
        /// filled.
        /// </summary>
        private static readonly List<Collider> TargetColliderBuffer = new List<Collider>(16);
        /// <summary>
        /// Filled by Character.GetCharactersInRange and emptied again before IsBlockedByCharacter
        /// returns.
        /// </summary>
        private static readonly List<Character> NearbyCharacterBuffer = new List<Character>(16);
        /// <summary>
        /// RaycastNonAlloc stores at most 16 hits, and any further hits along the ray are dropped
        /// before the closest one is chosen.
        /// </summary>
        private static readonly RaycastHit[] SurfaceHitBuffer = new RaycastHit[16];
        
        // True while an edited piece stands in for the placement ghost.
        private static bool _isValidatingEditedPiece;

        /// <summary>
        /// Read-only view of the flag, so other code can tell an edited-piece validation apart from
        /// a normal ghost update.
        /// </summary>
        public static bool IsValidatingEditedPiece => _isValidatingEditedPiece;

        /// <summary>
        /// The piece being repaired or removed, whose position station range checks use.
        /// </summary>
        public static Piece RepairOrRemoveTarget { get; set; }

        /// <summary>
        /// True when the position is inside the active area and its zone is loaded.
        /// </summary>
        public static bool IsInsideActiveLoadedZone(Vector3 position)
        {
            // Both must hold: a position in the active area whose zone is not yet loaded still
            // counts as outside.
            return !ZNetScene.instance.OutsideActiveArea(position) && ZoneSystem.instance.IsZoneLoaded(position);
        }

        /// <summary>
        /// Marks a valid ghost outside the active loaded zone as invalid.
        /// </summary>
        public static void RejectGhostOutsideActiveZone(Player player)
        {
            // Only a Valid result is downgraded, so any other status keeps its more specific
            // message.
            if (player.m_placementStatus != Player.PlacementStatus.Valid)
            {
                return;
            }

            // Reads the ghost's position without a null check, so the player must have a placement
            // ghost whenever the status is Valid.
            if (IsInsideActiveLoadedZone(player.m_placementGhost.transform.position))
            {
                return;
            }

            // Sets both the status and the ghost colour, as SetStatus does outside edit
            // validation.
            player.m_placementStatus = Player.PlacementStatus.Invalid;
            player.SetPlacementGhostValid(false);
        }

        /// <summary>
        /// Moves a station range check made from the player's position to the repair or remove target, or to the
        /// active target object.
        /// </summary>
        public static void OverrideStationRangePoint(ref Vector3 point)
        {
            // Leaves the point unchanged while the mod is disabled.
            if (!ModConfig.General.EnableMod.Value)
            {
                return;
            }

            // The redirect applies in the build camera, or from the player's own view only when
            // the config option asks for it.
            if (!BuildStateManager.IsBuildCameraActive && !ModConfig.General.ValidateStationRangeAtPieceLocation.Value)
            {
                return;
            }

            var player = Player.m_localPlayer;
            // Only a point within 0.1 units of the player (squared distance 0.01) is taken as the
            // player's own position. A point 0.05 away gives 0.0025 and is moved; one 0.2 away
            // gives 0.04 and is kept as the caller set it.
            if (!player || (point - player.transform.position).sqrMagnitude > 0.01f)
            {
                return;
            }

            // The repair or remove target wins over the active target; the Unity truth test also
            // sends a destroyed target to the fallback.
            var targetObject = RepairOrRemoveTarget
                ? RepairOrRemoveTarget.gameObject
                : BuildStateManager.GetActiveTargetObject(player);
            // With no target, or an inactive one, the check stays at the player's position.
            if (targetObject && targetObject.activeInHierarchy)
            {
                point = targetObject.transform.position;
            }
        }

        /// <summary>
        /// Validates a piece being edited, restoring the prefab ghost and the piece's pose afterwards.
        /// </summary>
        public static Player.PlacementStatus ValidateEditedPiece(Player player, Piece editedPiece, bool flashGuardStone)
        {
            // The prefab ghost and the piece's pose are saved first, so the finally block can
            // restore them whatever the update does.
            var ghost = player.m_placementGhost;
            var editedTransform = editedPiece.transform;
            var originalPosition = editedTransform.position;
            var originalRotation = editedTransform.rotation;

            // The flag is raised before the swap, so any status written during the update skips
            // the ghost colour and uses the edit clipping rule.
            _isValidatingEditedPiece = true;
            // The edited piece takes the ghost slot, so the game's placement update positions and
            // validates it in place of the prefab ghost.
            player.m_placementGhost = editedPiece.gameObject;
            try
            {
                // If the update throws, the finally block still restores the ghost, the flag and
                // the pose before the exception propagates.
                player.UpdatePlacementGhost(flashGuardStone);
            }
            finally
            {
                player.m_placementGhost = ghost;
                _isValidatingEditedPiece = false;

                // The placement update may have moved the piece, so its original pose is put back.
                PieceUtils.SetPoseIfChanged(editedTransform, originalPosition, originalRotation);
            }

            // The status is read after the restore; it is the value the placement update last
            // wrote.
            var status = player.m_placementStatus;
            // Only Valid counts as valid for the highlight; every other status shows the invalid
            // highlight.
            ApplyEditHighlight(editedPiece, status == Player.PlacementStatus.Valid);
            return status;
        }

        /// <summary>
        /// Highlights an edited piece: the configured edit colour when valid, the game's invalid highlight otherwise.
        /// </summary>
        public static void ApplyEditHighlight(Piece piece, bool isValid)
        {
            // A piece without WearNTear gets only the game's invalid highlight, switched on or
            // off, and never the edit colour.
            if (!piece.TryGetComponent(out WearNTear wearNTear))
            {
                piece.SetInvalidPlacementHeightlight(!isValid);
                return;
            }

            // Highlight runs before the colour writes below, so the configured colour is written
            // after it.
            wearNTear.Highlight();
            if (!isValid)
            {
                piece.SetInvalidPlacementHeightlight(true);
                return;
            }

            piece.SetInvalidPlacementHeightlight(false);
            var color = ModConfig.Build.EditHighlightColor.Value;
            var pieceObject = piece.gameObject;
            MaterialMan.instance.SetValue(pieceObject, ShaderProps._Color, color, false);
            // Emission is the edit colour at 40 percent; (1, 0.5, 0, 1) gives (0.4, 0.2, 0, 0.4),
            // since Unity's Color times float also scales alpha.
            MaterialMan.instance.SetValue(pieceObject, ShaderProps._EmissionColor, color * 0.4f, false);
        }

        /// <summary>
        /// Validates the current placement ghost.
        /// </summary>
        public static void ValidateGhost(Player player, bool flashGuardStone)
        {
            var ghost = player.m_placementGhost;
            // A missing ghost, or one without a Piece, leaves the status as it was; the status
            // Validate returns is not used here.
            if (ghost && ghost.TryGetComponent(out Piece piece))
            {
                Validate(player, ghost, piece, flashGuardStone);
            }
        }

        /// <summary>
        /// Maps a placement status to the message shown beside the cursor.
        /// </summary>
        public static string GetStatusMessage(Player.PlacementStatus status)
        {
            // Maps each status to a localization token; Invalid, NoRayHits and any status not
            // listed share $msg_invalidplacement.
            switch (status)
            {
                case Player.PlacementStatus.NoBuildZone: return "$msg_nobuildzone";
                case Player.PlacementStatus.BlockedbyPlayer: return "$msg_blocked";
                case Player.PlacementStatus.PrivateZone: return "$msg_privatezone";
                case Player.PlacementStatus.MoreSpace: return "$msg_needspace";
                case Player.PlacementStatus.NoTeleportArea: return "$msg_noteleportarea";
                case Player.PlacementStatus.Invalid: return "$msg_invalidplacement";
                case Player.PlacementStatus.NoRayHits: return "$msg_invalidplacement";
                case Player.PlacementStatus.ExtensionMissingStation: return "$msg_extensionmissingstation";
                case Player.PlacementStatus.WrongBiome: return "$msg_wrongbiome";
                case Player.PlacementStatus.NeedCultivated: return "$msg_needcultivated";
                case Player.PlacementStatus.NeedDirt: return "$msg_needdirt";
                case Player.PlacementStatus.NotInDungeon: return "$msg_notindungeon";
                case Player.PlacementStatus.TooHighToReachGround: return "$msg_snowtoodeep";
                case Player.PlacementStatus.NeedDeepSnow: return "$msg_nosnow";
                default: return "$msg_invalidplacement";
            }
        }

        /// <summary>
        /// Runs the rules in the game's order and returns at the first failure, so when several
        /// rules fail the earliest one's status is reported; only passing every rule writes Valid.
        /// </summary>
        private static Player.PlacementStatus Validate(Player player, GameObject ghost, Piece piece, bool flashGuardStone)
        {
            var position = ghost.transform.position;
            if (!IsInsideActiveLoadedZone(position))
            {
                return SetStatus(player, Player.PlacementStatus.Invalid);
            }

            if (Location.IsInsideNoBuildLocation(position))
            {
                return SetStatus(player, Player.PlacementStatus.NoBuildZone);
            }

            // A piece without PrivateArea is checked with radius 0 and no area of its own, so only
            // existing guarded areas at the point matter.
            var hasPrivateArea = piece.TryGetComponent(out PrivateArea privateArea);
            var privateRadius = hasPrivateArea ? privateArea.m_radius : 0f;
            if (!PrivateArea.CheckAccess(position, privateRadius, flashGuardStone, hasPrivateArea))
            {
                return SetStatus(player, Player.PlacementStatus.PrivateZone);
            }

            // Any live character overlapping the object's colliders blocks placement, however
            // shallow the overlap.
            if (IsBlockedByCharacter(ghost, position))
            {
                return SetStatus(player, Player.PlacementStatus.BlockedbyPlayer);
            }

            var biome = Heightmap.FindBiome(position);
            // None means any biome; otherwise the biome flags are ANDed. Allowed
            // Meadows|BlackForest with biome Swamp gives 0, so WrongBiome.
            if (piece.m_onlyInBiome != Heightmap.Biome.None && (biome & piece.m_onlyInBiome) == 0)
            {
                return SetStatus(player, Player.PlacementStatus.WrongBiome);
            }

            // Interiors reject a piece only when neither the environment override nor the
            // DungeonBuild global key allows building; a missing EnvMan or ZoneSystem counts as
            // not allowing it.
            if (!piece.m_allowedInDungeons && Character.InInterior(position))
            {
                var overridden = EnvMan.instance != null && EnvMan.instance.CheckInteriorBuildingOverride();
                var interiorsAllowed = ZoneSystem.instance != null
                    && ZoneSystem.instance.GetGlobalKey(GlobalKeys.DungeonBuild);
                if (!overridden && !interiorsAllowed)
                {
                    return SetStatus(player, Player.PlacementStatus.NotInDungeon);
                }
            }

            // A null result from IsPointInsideArea means the point is outside every teleport area.
            if (piece.m_onlyInTeleportArea
                && EffectArea.IsPointInsideArea(position, EffectArea.Type.Teleport) == null)
            {
                return SetStatus(player, Player.PlacementStatus.NoTeleportArea);
            }

            // As a side effect, validation starts the link effect to the closest station in range
            // or stops it when none is found.
            if (piece.TryGetComponent(out StationExtension stationExtension))
            {
                var station = stationExtension.FindClosestStationInRange(position);
                if (station)
                {
                    stationExtension.StartConnectionEffect(station, 1f);
                }
                else
                {
                    stationExtension.StopConnectionEffect();
                    return SetStatus(player, Player.PlacementStatus.ExtensionMissingStation);
                }

                // Another extension within the piece's space requirement gives MoreSpace, but only
                // after a station was found.
                if (stationExtension.OtherExtensionInRange(piece.m_spaceRequirement))
                {
                    return SetStatus(player, Player.PlacementStatus.MoreSpace);
                }
            }

            // Runs only when the piece has both a block radius and at least one blocking piece
            // type.
            if (piece.m_blockRadius > 0f && piece.m_blockingPieces.Count > 0)
            {
                var overlapCount = Physics.OverlapSphereNonAlloc(position, piece.m_blockRadius, OverlapColliderBuffer, PieceLayerMask);
                var adjacent = false;
                // The outer loop stops at the first blocking neighbour, so the remaining overlaps
                // are not looked at.
                for (var i = 0; i < overlapCount && !adjacent; i++)
                {
                    var overlapping = OverlapColliderBuffer[i].GetComponentInParent<Piece>();
                    // Colliders with no Piece above them, and the piece's own colliders, are
                    // skipped.
                    if (!overlapping || overlapping == piece)
                    {
                        continue;
                    }

                    for (var p = 0; p < piece.m_blockingPieces.Count; p++)
                    {
                        var blocker = piece.m_blockingPieces[p];
                        // Pieces are matched by m_name with an ordinal comparison, so any piece
                        // with the same name as a blocker counts, not just that prefab.
                        if (blocker && string.Equals(blocker.m_name, overlapping.m_name, StringComparison.Ordinal))
                        {
                            adjacent = true;
                            break;
                        }
                    }
                }

                // Collider references are released after the query.
                Array.Clear(OverlapColliderBuffer, 0, overlapCount);
                if (adjacent)
                {
                    return SetStatus(player, Player.PlacementStatus.MoreSpace);
                }
            }

            // Penetrations up to 0.2 units are tolerated; the check runs only for pieces flagged
            // m_noClipping.
            if (piece.m_noClipping && IsClippingBlocked(player, ghost, 0.2f))
            {
                return SetStatus(player, Player.PlacementStatus.Invalid);
            }

            // The downward surface ray is cast only when at least one ground, water, slope,
            // cultivation, vegetation or snow rule applies to this piece.
            var requiresTerrainCheck = piece.m_groundOnly || piece.m_groundPiece || piece.m_waterPiece
                || piece.m_noInWater || piece.m_notOnTiltingSurface || piece.m_cultivatedGroundOnly
                || piece.m_vegetationGroundOnly || (piece.m_allowedInDeepSnow == false && biome == Heightmap.Biome.DeepNorth)
                || piece.m_requireDeepSnow;
            if (requiresTerrainCheck)
            {
                // Pieces that care about water use the mask that includes water, so a water
                // surface can be the closest hit.
                var surfaceMask = piece.m_waterPiece || piece.m_noInWater
                    ? player.m_placeWaterRayMask
                    : player.m_placeRayMask;
                // The ray starts 0.5 above the position, so water pieces probe down to 4.0 below
                // it and other pieces down to 1.0 below it.
                var surfaceDistance = piece.m_waterPiece ? 4.5f : 1.5f;
                // The piece's own transform is ignored, so the object under test never counts as
                // its own surface.
                var hasSurface = TryRaycastSurface(position, surfaceMask, surfaceDistance, piece.transform, out var hit);
                Heightmap heightmap = null;
                // A heightmap is found only when the closest hit is terrain; a piece or rock under
                // the point leaves it null.
                if (hasSurface && hit.collider.TryGetComponent(out Heightmap foundHeightmap))
                {
                    heightmap = foundHeightmap;
                }

                var isWater = hasSurface && hit.collider.gameObject.layer == WaterLayer;
                // Holding either alt-place button lets a water piece be placed where no water was
                // hit.
                var altPlace = ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyAltPlace");

                if (piece.m_waterPiece && !isWater && !altPlace)
                {
                    return SetStatus(player, Player.PlacementStatus.Invalid);
                }

                if (piece.m_noInWater && isWater)
                {
                    return SetStatus(player, Player.PlacementStatus.Invalid);
                }

                if (piece.m_groundOnly || piece.m_groundPiece)
                {
                    if (!heightmap)
                    {
                        return SetStatus(player, Player.PlacementStatus.Invalid);
                    }
                }

                // A normal with y below 0.8 is a slope steeper than about 36.9 degrees; when
                // nothing is hit this rule passes.
                if (piece.m_notOnTiltingSurface && hasSurface && hit.normal.y < 0.8f)
                {
                    return SetStatus(player, Player.PlacementStatus.Invalid);
                }

                if (piece.m_cultivatedGroundOnly)
                {
                    // With no surface hit the heightmap is null, so hit.point is never read from
                    // the default hit.
                    if (!heightmap || !heightmap.IsCultivated(hit.point))
                    {
                        return SetStatus(player, Player.PlacementStatus.NeedCultivated);
                    }
                }

                if (piece.m_vegetationGroundOnly)
                {
                    if (!heightmap)
                    {
                        return SetStatus(player, Player.PlacementStatus.NeedDirt);
                    }

                    var pointBiome = heightmap.GetBiome(hit.point, 0.02f, false);
                    var vegetationMask = heightmap.GetVegetationMask(hit.point);
                    // The rule is inverted in the Ash Lands: a mask of 0.05 passes there but fails
                    // elsewhere, 0.3 fails there but passes elsewhere, and 0.2 fails in both.
                    if (pointBiome == Heightmap.Biome.AshLands ? vegetationMask > 0.1f : vegetationMask < 0.25f)
                    {
                        return SetStatus(player, Player.PlacementStatus.NeedDirt);
                    }
                }

                // Compares the heightmap's cultivation mask at the hit with the player's deep-snow
                // build height; with no terrain under the point this rule passes.
                if (!piece.m_allowedInDeepSnow && biome == Heightmap.Biome.DeepNorth && heightmap
                    && heightmap.GetCultivationMask(hit.point) > player.m_deepSnowBuildHeight)
                {
                    return SetStatus(player, Player.PlacementStatus.TooHighToReachGround);
                }

                if (piece.m_requireDeepSnow)
                {
                    // Deep-snow pieces need the DeepNorth biome, terrain under the point and a
                    // cultivation mask above zero there.
                    if (biome != Heightmap.Biome.DeepNorth || !heightmap
                        || heightmap.GetCultivationMask(hit.point) <= 0f)
                    {
                        return SetStatus(player, Player.PlacementStatus.NeedDeepSnow);
                    }
                }
            }

            // Reached only when every applicable rule passed.
            return SetStatus(player, Player.PlacementStatus.Valid);
        }

        /// <summary>
        /// Tests each enabled, solid, convex collider of the object at its current pose against the
        /// collider of every living character within 30 units, and returns true on the first
        /// penetration; an object with no colliders never blocks.
        /// </summary>
        private static bool IsBlockedByCharacter(GameObject targetObject, Vector3 position)
        {
            TargetColliderBuffer.Clear();
            targetObject.GetComponentsInChildren(TargetColliderBuffer);
            if (TargetColliderBuffer.Count == 0)
            {
                return false;
            }

            NearbyCharacterBuffer.Clear();
            Character.GetCharactersInRange(position, 30f, NearbyCharacterBuffer);

            var clipping = false;
            for (var colliderIndex = 0; colliderIndex < TargetColliderBuffer.Count && !clipping; colliderIndex++)
            {
                var collider = TargetColliderBuffer[colliderIndex];
                if (!collider || !collider.enabled || collider.isTrigger)
                {
                    continue;
                }

                // ComputePenetration is undefined for non-convex meshes.
                if (collider is MeshCollider mesh && !mesh.convex)
                {
                    continue;
                }

                for (var characterIndex = 0; characterIndex < NearbyCharacterBuffer.Count; characterIndex++)
                {
                    var character = NearbyCharacterBuffer[characterIndex];
                    // Dead characters are ignored, as are characters whose collider is missing or
                    // disabled.
                    if (!character || character.IsDead())
                    {
                        continue;
                    }

                    var characterCollider = character.GetCollider();
                    if (!characterCollider || !characterCollider.enabled)
                    {
                        continue;
                    }

                    var pieceTransform = collider.transform;
                    var characterTransform = characterCollider.transform;
                    // Any penetration counts here, with no depth limit, unlike HasInvalidClipping.
                    if (Physics.ComputePenetration(
                        collider, pieceTransform.position, pieceTransform.rotation,
                        characterCollider, characterTransform.position, characterTransform.rotation,
                        out _, out _))
                    {
                        clipping = true;
                        break;
                    }
                }
            }

            // Both buffers are emptied so they hold no references between calls.
            TargetColliderBuffer.Clear();
            NearbyCharacterBuffer.Clear();
            return clipping;
        }

        /// <summary>
        /// Outside edit validation this is just the game's TestGhostClipping; during it, the game
        /// test runs only after HasInvalidClipping returns true, because &amp;&amp; short-circuits.
        /// </summary>
        private static bool IsClippingBlocked(Player player, GameObject targetObject, float maxPenetration)
        {
            // While an edited piece is validated, the game's clipping test only counts when the piece also penetrates
            // another collider deeper than the limit.
            return (!_isValidatingEditedPiece || HasInvalidClipping(targetObject, player.m_placeRayMask, maxPenetration))
                && player.TestGhostClipping(targetObject, maxPenetration);
        }

        /// <summary>
        /// Collects colliders on the place mask within 10 units of the target's origin, excluding
        /// the target's own and non-convex ones, and returns true when any solid convex target
        /// collider penetrates one of them deeper than the limit. With the 0.2 limit, a depth of
        /// 0.15 passes and 0.25 fails.
        /// </summary>
        private static bool HasInvalidClipping(GameObject targetObject, int placeRayMask, float maxPenetration)
        {
            var targetTransform = targetObject.transform;

            TargetColliderBuffer.Clear();
            targetObject.GetComponentsInChildren(TargetColliderBuffer);
            if (TargetColliderBuffer.Count == 0)
            {
                return false;
            }

            // The sphere is centred on the target's root position, and at most 128 nearby
            // colliders are considered.
            var overlapCount = Physics.OverlapSphereNonAlloc(targetTransform.position, 10f, OverlapColliderBuffer, placeRayMask);

            var invalidClipping = false;
            for (var colliderIndex = 0; colliderIndex < TargetColliderBuffer.Count && !invalidClipping; colliderIndex++)
            {
                var collider = TargetColliderBuffer[colliderIndex];
                if (!collider || !collider.enabled || collider.isTrigger)
                {
                    continue;
                }

                // ComputePenetration is undefined for non-convex meshes.
                if (collider is MeshCollider mesh && !mesh.convex)
                {
                    continue;
                }

                for (var overlapIndex = 0; overlapIndex < overlapCount; overlapIndex++)
                {
                    var overlapping = OverlapColliderBuffer[overlapIndex];
                    // IsChildOf is true for the target's own transform too, so all of the target's
                    // colliders are excluded.
                    if (!overlapping || overlapping.transform.IsChildOf(targetTransform))
                    {
                        continue;
                    }

                    if (overlapping is MeshCollider overlapMesh && !overlapMesh.convex)
                    {
                        continue;
                    }

                    var overlapTransform = overlapping.transform;
                    if (Physics.ComputePenetration(
                        collider, collider.transform.position, collider.transform.rotation,
                        overlapping, overlapTransform.position, overlapTransform.rotation,
                        out _, out var penetrationDistance) && penetrationDistance > maxPenetration)
                    {
                        invalidClipping = true;
                        break;
                    }
                }
            }

            TargetColliderBuffer.Clear();
            // Collider references are released after the query.
            Array.Clear(OverlapColliderBuffer, 0, overlapCount);
            return invalidClipping;
        }

        /// <summary>
        /// Casts down from 0.5 above the position and returns the nearest hit outside ignoredRoot;
        /// RaycastNonAlloc hits come in no set order, so the nearest is found by comparison.
        /// </summary>
        private static bool TryRaycastSurface(Vector3 position, int rayMask, float maxDistance, Transform ignoredRoot,
            out RaycastHit closestHit)
        {
            // Use the reused buffer rather than allocating RaycastAll arrays.
            var hitCount = Physics.RaycastNonAlloc(
                position + Vector3.up * 0.5f,
                Vector3.down,
                SurfaceHitBuffer,
                maxDistance,
                rayMask);

            // Stays default when nothing qualifies; callers must check the return value before
            // using the hit.
            closestHit = default;
            var closestDistance = float.MaxValue;
            var found = false;

            for (var i = 0; i < hitCount; i++)
            {
                var hit = SurfaceHitBuffer[i];
                // A hit at the same distance as the current best does not replace it, so ties keep
                // the earlier entry.
                if (!hit.collider || hit.collider.transform.IsChildOf(ignoredRoot) || hit.distance >= closestDistance)
                {
                    continue;
                }

                closestDistance = hit.distance;
                closestHit = hit;
                found = true;
            }

            // RaycastHit references Unity objects, so release the buffer entries after the query.
            Array.Clear(SurfaceHitBuffer, 0, hitCount);
            return found;
        }

        /// <summary>
        /// Writes the status and returns it, so each rule can end Validate with a single return.
        /// </summary>
        private static Player.PlacementStatus SetStatus(Player player, Player.PlacementStatus status)
        {
            player.m_placementStatus = status;

            // An edited piece stands in for the ghost, so the ghost's validity colour is left alone.
            if (!_isValidatingEditedPiece)
            {
                // The ghost turns valid only for Valid; every other status marks it invalid.
                player.SetPlacementGhostValid(status == Player.PlacementStatus.Valid);
            }

            return status;
        }
    }
}
