/*
 * Takes over the game camera while the build camera is active and flies it as a free camera
 * tethered to the player. InterceptCameraUpdate returns false after it has driven the camera
 * itself. It returns true when the normal update should run, and may first zero the zoom
 * sensitivity for that update. Each flight frame, UpdateBuildCamera starts the flight lazily and
 * reads input. It then asks BuildCameraPhysics for a smoothed rotation and a velocity step, clamps
 * the result to the tether radius and resolves collisions. The resulting pose is stored for
 * ApplyFlightPose to write onto the camera. Deactivate clears this state and destroys the rig.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Camera
{
    public static class BuildCameraController
    {
        /// <summary>
        /// This is true from InitializeFlight until Deactivate, and it gates both ApplyFlightPose
        /// and the deactivation log line.
        /// </summary>
        private static bool _isInitialized;
        /// <summary>
        /// This flag makes the tether log fire once per crossing instead of every frame spent at
        /// the boundary.
        /// </summary>
        private static bool _wasBoundaryClamped;
        /// <summary>
        /// The pose is computed in UpdateBuildCamera and only reaches the camera transform through
        /// ApplyFlightPose.
        /// </summary>
        private static Vector3 _flightPosition;
        private static Quaternion _flightRotation;

        public static void Deactivate()
        {
            // The log line is written only when a flight was actually running, so repeated calls
            // stay quiet.
            if (_isInitialized)
            {
                Plugin.LogInfo("[BuildCameraController] Build Camera deactivated. Camera returned to player.");
            }

            _isInitialized = false;
            _wasBoundaryClamped = false;
            BuildCameraRig.Destroy();
        }

        public static bool InterceptCameraUpdate(float deltaTime, GameCamera camera, out float previousZoomSensitivity)
        {
            // The value is captured before anything changes, so RestoreZoomSensitivity can put it
            // back after the zoom is zeroed below.
            previousZoomSensitivity = camera.m_zoomSens;

            if (!ModConfig.General.EnableMod.Value)
            {
                if (_isInitialized)
                {
                    Deactivate();
                }

                return true;
            }

            if (BuildStateManager.IsBuildCameraActive)
            {
                UpdateBuildCamera(deltaTime, camera);
                // Returning false tells the caller that this frame's camera update has already
                // been handled here.
                return false;
            }

            if (_isInitialized)
            {
                Deactivate();
            }

            // In any edit state other than Normal, and when not targeting a terrain operation,
            // zoom is disabled for this update only.
            if (BuildStateManager.EditState != PlacementEditState.Normal &&
                !BuildStateManager.IsTerrainOpTarget)
            {
                camera.m_zoomSens = 0f;
            }

            return true;
        }

        public static void RestoreZoomSensitivity(GameCamera camera, float previousZoomSensitivity)
        {
            camera.m_zoomSens = previousZoomSensitivity;
        }

        /// <summary>
        /// Prevent unrelated gameplay systems from reclaiming player input while the flight avatar
        /// deliberately separates the mouse aim and movement anchor from the player model.
        /// </summary>
        public static void OverrideTakeInput(ref bool canTakeInput)
        {
            // Only ever forces false; when the build camera is inactive, the incoming value is
            // left untouched.
            if (ModConfig.General.EnableMod.Value && BuildStateManager.IsBuildCameraActive)
            {
                canTakeInput = false;
            }
        }

        /// <summary>
        /// Some Valheim controller helpers still sample the player cameraRoot while the mod temporarily
        /// restores vanilla head bob. Reapply the actual flight pose after those subsystems finish using
        /// the same player-derived source, preventing bob from moving the visible/target camera.
        /// </summary>
        public static void ApplyFlightPose(GameCamera camera)
        {
            if (_isInitialized)
            {
                camera.transform.SetPositionAndRotation(_flightPosition, _flightRotation);
                // The near clip plane is reset to its minimum each time the pose is applied.
                camera.m_camera.nearClipPlane = camera.m_nearClipPlaneMin;
            }
        }

        private static void InitializeFlight(Player player, GameCamera camera)
        {
            var playerPosition = player.transform.position;
            var flightStart = camera.transform.position;
            // If the camera sits at the origin or is more than 25 m from the player (for example
            // 30 m away), flight starts at the player's eye instead.
            if (flightStart == Vector3.zero ||
                Vector3.Distance(flightStart, playerPosition) > 25f)
            {
                flightStart = player.m_eye.position;
            }

            camera.transform.position = flightStart;
            // The physics state is seeded from the same start pose, so velocity and look smoothing
            // begin from rest.
            BuildCameraPhysics.Initialize(flightStart, camera.transform.rotation);
            _isInitialized = true;
            _wasBoundaryClamped = false;

            if (ModConfig.IsInfoLogging)
            {
                Plugin.LogInfo($"[BuildCameraController] Build Camera activated at position={flightStart}, anchored to player at {playerPosition} (tether radius: {ModConfig.Build.BuildCameraTetherRadius.Value:F0}m).");
            }
        }

        private static void UpdateBuildCamera(float deltaTime, GameCamera camera)
        {
            var player = Player.m_localPlayer;
            // Both the build-camera state and the local flight state are cleared, so the next
            // intercept call does not re-enter flight.
            if (!player || player.IsDead() || player.IsTeleporting() || !player.InPlaceMode())
            {
                BuildStateManager.ExitBuildCamera();
                Deactivate();
                return;
            }

            // Flight starts on the first active frame rather than when the build camera is toggled
            // on.
            if (!_isInitialized)
            {
                InitializeFlight(player, camera);
            }

            var moveBasis = camera.transform;
            // While text input or a menu is open, look, move and sprint are zeroed, so the
            // smoothed velocity eases down to a stop.
            var isTextInputOrMenuOpen = InputUtils.IsTextInputOrMenuOpen();
            var lookDelta = isTextInputOrMenuOpen ? Vector2.zero : InputUtils.GetBuildCameraLookDelta(deltaTime);
            var inputVector = isTextInputOrMenuOpen ? Vector3.zero : InputUtils.GetBuildCameraMoveDirection(moveBasis);
            var isSprinting = !isTextInputOrMenuOpen && InputUtils.IsBuildCameraSprintHeld();

            var targetRotation = BuildCameraPhysics.UpdateFlightRotation(lookDelta, deltaTime);
            var currentPosition = camera.transform.position;
            // The order is velocity step, then tether clamp, then collision, so the collision test
            // runs against the already-tethered target.
            var desiredPosition = ClampToAvatarTether(
                BuildCameraPhysics.StepFlightVelocity(currentPosition, inputVector, isSprinting, deltaTime),
                player.transform.position);
            var safePosition = BuildCameraPhysics.ResolveWorldCollision(currentPosition, desiredPosition);

            // The next frame steps from camera.transform.position, so that position must carry
            // this stored pose, which ApplyFlightPose writes.
            _flightPosition = safePosition;
            _flightRotation = targetRotation;
            BuildCameraRig.UpdateRig(player, camera.transform);
            // Auto pickup is centred on the collision-resolved position, not on the player.
            BuildCameraAutoPickup.ScanAndCollect(player, safePosition);
        }

        private static Vector3 ClampToAvatarTether(Vector3 position, Vector3 anchorPosition)
        {
            var tetherRadius = ModConfig.Build.BuildCameraTetherRadius.Value;
            var offset = position - anchorPosition;
            // Squared lengths avoid a square root. With a radius of 30 and an offset of 40, 1600 >
            // 900, so the point is pulled back to 30 m along the same direction.
            if (offset.sqrMagnitude > tetherRadius * tetherRadius)
            {
                if (!_wasBoundaryClamped)
                {
                    _wasBoundaryClamped = true;
                    if (ModConfig.IsDebugLogging)
                    {
                        Plugin.LogDebug($"[BuildCameraController] Build Camera reached tether boundary ({tetherRadius:F1}m from player).");
                    }
                }

                return anchorPosition + (offset.normalized * tetherRadius);
            }

            // Clearing the flag here lets the next boundary crossing log again.
            _wasBoundaryClamped = false;
            return position;
        }
    }
}
