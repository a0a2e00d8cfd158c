/*
 * Stores the orientation as three Euler angles, each kept in the 0–360 range, and builds the
 * quaternion from them with Quaternion.Euler on demand. As a result, steps add to the stored
 * angles rather than compounding as quaternion products.
 */
using QuaraVel.Core.Placement;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Rotation.Rotators 
{
    /// <summary>
    /// Rotator that orients pieces by Euler angles on fixed world axes.
    /// </summary>
    public sealed class WorldEulerRotator : IRotator 
    {
        public string Name => "WorldEulerRotator";

        private Vector3 _eulerAngles;

        public void Rotate(Vector3 axis, float angle) 
        {
            // Each axis component scales the step into its angle. For example, y = 5 with axis up
            // and angle -15 gives Repeat(-10, 360) = 350.
            _eulerAngles.x = Mathf.Repeat(_eulerAngles.x + axis.x * angle, 360f);
            _eulerAngles.y = Mathf.Repeat(_eulerAngles.y + axis.y * angle, 360f);
            _eulerAngles.z = Mathf.Repeat(_eulerAngles.z + axis.z * angle, 360f);
        }

        public void ResetRotation() 
        {
            _eulerAngles = Vector3.zero;
        }

        public void ResetAxis(RotationAxis axis)
        {
            _eulerAngles = BuildFrameBasis.ZeroAxis(_eulerAngles, axis);
        }

        public void SyncFromRotation(Quaternion rotation) 
        {
            // Decomposing the quaternion can yield angles that differ from those entered while
            // describing the same orientation.
            _eulerAngles = rotation.eulerAngles;
        }

        public Quaternion GetRotation() => Quaternion.Euler(_eulerAngles);

        public Vector3 GetEulerAngles() => _eulerAngles;
    }
}
