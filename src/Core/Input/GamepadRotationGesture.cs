/*
 * Turns held gamepad rotate input into discrete step signs with key-repeat timing, using one
 * shared timer. ReadStepSign, called each frame, returns a step immediately when a direction
 * starts. After 0.25 s it repeats; each repeat rewinds the timer to 0.17, so later repeats come
 * about every 0.08 s. It returns 0 and resets the timer whenever no direction is held.
 */
using UnityEngine;

namespace QuaraVel.Core.Input
{
    public static class GamepadRotationGesture
    {
        private const float StickThreshold = 0.5f;
        private const float FirstRepeatDelay = 0.25f;
        private const float RepeatTimerRewind = 0.17f;

        private static float _rotateTimer;

        public static int ReadStepSign(float deltaTime)
        {
            var direction = GetDirection();
            if (direction == 0)
            {
                _rotateTimer = 0f;
                return 0;
            }

            var sign = 0;
            // A zero timer means the direction started this frame, so the first step fires at
            // once.
            if (_rotateTimer == 0f)
            {
                sign = direction;
            }
            else if (_rotateTimer > FirstRepeatDelay)
            {
                sign = direction;
                _rotateTimer = RepeatTimerRewind;
            }

            _rotateTimer += deltaTime;
            return sign;
        }

        private static int GetDirection()
        {
            // With build input inactive or the chord layer held, no rotation is read, and that
            // also resets the timer.
            if (!GamepadChordLayer.IsBuildInputActive || GamepadChordLayer.IsHeld)
            {
                return 0;
            }

            if (ZInput.InputLayout == InputLayout.Default)
            {
                var stickX = ZInput.GetJoyRightStickX();
                if (!ZInput.GetButton("JoyRotate") || Mathf.Abs(stickX) <= StickThreshold)
                {
                    return 0;
                }

                // Pushing the stick left (negative X) gives +1 and pushing it right gives -1, and
                // the rotate button must also be held.
                return stickX < 0f ? 1 : -1;
            }

            if (ZInput.GetButton("JoyRotate"))
            {
                return -1;
            }

            return ZInput.GetButton("JoyRotateRight") ? 1 : 0;
        }
    }
}
