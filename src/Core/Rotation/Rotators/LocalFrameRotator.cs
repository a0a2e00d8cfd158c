/*
 * Stores a single quaternion and turns it about the piece's own axes by multiplying on the right.
 * Its neutral value is identity, and synced rotations are stored as given.
 */
using QuaraVel.Core.Placement;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Rotation.Rotators 
{
    /// <summary>
    /// Rotator that applies rotations about the piece's own local axes.
    /// </summary>
    public sealed class LocalFrameRotator : IRotator 
    {
        public string Name => "LocalFrameRotator";

        private Quaternion _currentRotation = Quaternion.identity;

        public void Rotate(Vector3 axis, float angle) 
        {
            // Right multiplication applies each turn in the current local frame, so after a 90°
            // yaw a pitch step turns about the already-yawed right axis. Normalizing limits drift
            // over many steps.
            _currentRotation = Quaternion.Normalize(_currentRotation * Quaternion.AngleAxis(angle, axis));
        }

        public void ResetRotation() 
        {
            _currentRotation = Quaternion.identity;
        }

        public void ResetAxis(RotationAxis axis)
        {
            // The kept components are those of Unity's decomposition of the current quaternion,
            // each in the 0–360 range.
            _currentRotation = Quaternion.Euler(BuildFrameBasis.ZeroAxis(_currentRotation.eulerAngles, axis));
        }

        public void SyncFromRotation(Quaternion rotation) 
        {
            _currentRotation = rotation;
        }

        public Quaternion GetRotation() => _currentRotation;

        public Vector3 GetEulerAngles() => _currentRotation.eulerAngles;
    }
}
