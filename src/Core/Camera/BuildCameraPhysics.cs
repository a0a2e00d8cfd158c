/*
 * Holds the build camera's flight state in static fields: the smoothed velocity, smoothed yaw and
 * pitch with their target angles, and the last collision-free position. Initialize must run first
 * to seed this state. After that, each frame calls UpdateFlightRotation for the view,
 * StepFlightVelocity for an unclamped next position, and ResolveWorldCollision to turn that move
 * into a position clear of geometry.
 */
using QuaraVel.Configuration;
using UnityEngine;

namespace QuaraVel.Core.Camera
{
    public static class BuildCameraPhysics
    {
        /// <summary>
        /// A sphere of this radius around the camera is kept free of colliders.
        /// </summary>
        private const float ClearanceRadius = 0.35f;
        /// <summary>
        /// The camera stops this far short of a sphere-cast hit so it does not rest exactly on the
        /// surface.
        /// </summary>
        private const float SkinWidth = 0.04f;
        /// <summary>
        /// A move of this length or less is treated as no move at all.
        /// </summary>
        private const float MovementEpsilon = 0.0001f;

        private static readonly int FullCollisionMask = LayerMask.GetMask("terrain", "piece", "static_solid", "Default");
        /// <summary>
        /// When collision is set to ignore, only the terrain and static_solid layers block the
        /// camera.
        /// </summary>
        private static readonly int WorldOnlyCollisionMask = LayerMask.GetMask("terrain", "static_solid");

        private static Vector3 _currentVelocity;
        private static Vector3 _velocityAcceleration;
        /// <summary>
        /// This is updated only when a target position passes the overlap test, and it serves as
        /// the fallback when a later target is blocked.
        /// </summary>
        private static Vector3 _lastSafePosition;

        private static float _currentPitch;
        private static float _currentYaw;
        private static float _targetPitch;
        private static float _targetYaw;
        private static float _currentPitchVelocity;
        private static float _currentYawVelocity;

        public static void Initialize(Vector3 startPosition, Quaternion startRotation)
        {
            _currentVelocity = Vector3.zero;
            _velocityAcceleration = Vector3.zero;

            // eulerAngles.x lies in 0..360, so 350 becomes -10 and falls inside the ±89 clamp
            // range.
            _currentPitch = startRotation.eulerAngles.x;
            if (_currentPitch > 180f)
            {
                _currentPitch -= 360f;
            }

            _targetPitch = _currentPitch;

            _currentYaw = startRotation.eulerAngles.y;
            _targetYaw = _currentYaw;

            _currentPitchVelocity = 0f;
            _currentYawVelocity = 0f;

            _lastSafePosition = startPosition;
        }

        public static Quaternion UpdateFlightRotation(Vector2 lookDelta, float deltaTime)
        {
            _targetYaw += lookDelta.x;
            _targetPitch -= lookDelta.y;
            // The pitch is clamped short of ±90 so the view never reaches straight up or straight
            // down.
            _targetPitch = Mathf.Clamp(_targetPitch, -89f, 89f);

            var smoothTime = Mathf.Max(0.01f, ModConfig.Build.BuildCameraLookSmoothTime.Value);
            // _targetYaw is never wrapped. SmoothDampAngle follows the shortest angular
            // difference, so accumulated values past 360 still turn the short way.
            _currentYaw = Mathf.SmoothDampAngle(_currentYaw, _targetYaw, ref _currentYawVelocity, smoothTime, Mathf.Infinity, deltaTime);
            _currentPitch = Mathf.SmoothDampAngle(_currentPitch, _targetPitch, ref _currentPitchVelocity, smoothTime, Mathf.Infinity, deltaTime);

            return Quaternion.Euler(_currentPitch, _currentYaw, 0f);
        }

        public static Vector3 StepFlightVelocity(Vector3 currentPosition, Vector3 inputVector, bool isSprinting, float deltaTime)
        {
            var speed = isSprinting
                ? ModConfig.Build.BuildCameraFastMoveSpeed.Value
                : ModConfig.Build.BuildCameraMoveSpeed.Value;

            var targetVelocity = inputVector * speed;
            // The 0.02 floor keeps a zero or tiny configured smoothing time from collapsing the
            // damping.
            var smoothTime = Mathf.Max(0.02f, ModConfig.Build.BuildCameraSmoothTime.Value);
            // Velocity eases toward the target, so with zero input it decays to rest rather than
            // stopping instantly.
            _currentVelocity = Vector3.SmoothDamp(_currentVelocity, targetVelocity, ref _velocityAcceleration, smoothTime, Mathf.Infinity, deltaTime);

            return currentPosition + (_currentVelocity * deltaTime);
        }

        public static Vector3 ResolveWorldCollision(Vector3 fromPosition, Vector3 toPosition)
        {
            var displacement = toPosition - fromPosition;
            var distance = displacement.magnitude;
            if (distance <= MovementEpsilon)
            {
                return fromPosition;
            }

            var collisionMask = ModConfig.Build.BuildCameraIgnoreCollision.Value
                ? WorldOnlyCollisionMask
                : FullCollisionMask;

            var direction = displacement / distance;
            // On a hit, the camera advances to the hit distance minus the skin, and the rest of
            // the move slides along the surface plane. For example, a hit at 2 m advances it 1.96
            // m.
            if (Physics.SphereCast(
                    fromPosition,
                    ClearanceRadius,
                    direction,
                    out var hit,
                    distance,
                    collisionMask,
                    QueryTriggerInteraction.Ignore))
            {
                var safeDistance = Mathf.Max(0f, hit.distance - SkinWidth);
                var safePosition = fromPosition + (direction * safeDistance);
                var remaining = toPosition - safePosition;
                var slideOffset = Vector3.ProjectOnPlane(remaining, hit.normal);
                toPosition = safePosition + slideOffset;
            }

            // If the final target overlaps geometry, the last safe position is used when it is
            // still clear, otherwise the camera stays at the start of the move.
            if (Physics.CheckSphere(toPosition, ClearanceRadius, collisionMask, QueryTriggerInteraction.Ignore))
            {
                if (!Physics.CheckSphere(_lastSafePosition, ClearanceRadius, collisionMask, QueryTriggerInteraction.Ignore))
                {
                    return _lastSafePosition;
                }

                return fromPosition;
            }

            // Only a target that passes the overlap test becomes the new fallback position.
            _lastSafePosition = toPosition;
            return toPosition;
        }
    }
}
