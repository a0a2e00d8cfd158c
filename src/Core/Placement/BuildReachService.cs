/*
 * Finds the piece the player is aiming at and temporarily widens the player's placement distance.
 * GetAimedPiece prefers the game's own hover result and falls back to a camera raycast, optionally
 * checking the hit against the current placement distance. ApplyReachExpansion and RestoreReach
 * form a pair: the first returns the old distance, and the caller passes that value to the second
 * to put it back.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Placement 
{
    /// <summary>
    /// Handles raycast evaluations and reach boundary extensions during the build lifecycle.
    /// </summary>
    public static class BuildReachService 
    {
        public static Piece GetAimedPiece(Player player, bool enforceBuildReach = false) 
        {
            Piece hoveringPiece = player.m_hoveringPiece;
            if (hoveringPiece) 
            {
                return hoveringPiece;
            }

            UnityEngine.Camera camera = CameraUtils.GetActiveCamera();
            if (!camera) 
            {
                return null;
            }

            float reach = ModConfig.Build.MaxBuildReachDistance.Value;
            // The ray starts at the active camera and is limited by the configured reach and by
            // the player's removal ray mask.
            if (!Physics.Raycast(camera.transform.position, camera.transform.forward, out RaycastHit hit, reach, player.m_removeRayMask)) 
            {
                return null;
            }

            bool unrestrictedReach = BuildStateManager.IsBuildCameraActive || ModConfig.General.EnableExtendedAvatarReach.Value;
            // Distance is measured from the player's eye, not the camera. The check applies only
            // when the caller asks for build reach and neither the build camera nor extended
            // avatar reach is on.
            if (enforceBuildReach && !unrestrictedReach && Vector3.Distance(player.m_eye.position, hit.point) > player.m_maxPlaceDistance) 
            {
                return null;
            }

            // This can still return null when neither the hit collider nor any of its parents has
            // a Piece.
            return hit.collider.GetComponentInParent<Piece>();
        }

        public static float ApplyReachExpansion(Player player) 
        {
            float originalDistance = player.m_maxPlaceDistance;

            if (ModConfig.General.EnableMod.Value) 
            {
                if (BuildStateManager.IsBuildCameraActive)
                {
                    player.m_maxPlaceDistance = 1000f;
                }
                else if (ModConfig.General.EnableExtendedAvatarReach.Value) 
                {
                    // Max never shrinks the distance: an original of 8 with a configured 50
                    // becomes 50, but an original of 60 stays 60.
                    player.m_maxPlaceDistance = Mathf.Max(originalDistance, ModConfig.Build.MaxBuildReachDistance.Value);
                }
            }

            return originalDistance;
        }

        public static void RestoreReach(Player player, float originalDistance) 
        {
            // A zero or negative value leaves the current distance untouched.
            if (originalDistance > 0f) 
            {
                player.m_maxPlaceDistance = originalDistance;
            }
        }
    }
}
