/*
 * Holds a quaternion with the 45° corner-roof offset on its right side, so its neutral value is
 * the offset rather than identity. Rotate and ResetAxis act on the orientation beneath the offset
 * and keep the offset in place. SyncFromRotation expects a rotation that already carries it.
 */
using QuaraVel.Core.Placement;
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Rotation.Rotators 
{
    /// <summary>
    /// Rotator that applies local rotations relative to the corner roof base offset.
    /// </summary>
    public sealed class CornerRoofRotator : IRotator 
    {
        public string Name => "CornerRoofRotator";

        private Quaternion _roofRotation = BuildFrameBasis.CornerRoofBaseRotation;

        public void Rotate(Vector3 axis, float angle) 
        {
            Vector3 localAxis = BuildFrameBasis.InverseCornerRoofRotation * axis;
            // With the stored value R·B, multiplying by AngleAxis(angle, B⁻¹·axis) gives
            // R·AngleAxis(angle, axis)·B. The offset-free rotation R turns about its own local
            // axis, and B stays on the right.
            _roofRotation = Quaternion.Normalize(_roofRotation * Quaternion.AngleAxis(angle, localAxis));
        }

        public void ResetRotation() 
        {
            _roofRotation = BuildFrameBasis.CornerRoofBaseRotation;
        }

        public void ResetAxis(RotationAxis axis)
        {
            // This strips the offset, clears the chosen Euler components, and reapplies the offset
            // on the right.
            Vector3 currentEuler = (_roofRotation * BuildFrameBasis.InverseCornerRoofRotation).eulerAngles;
            Vector3 zeroedEuler = BuildFrameBasis.ZeroAxis(currentEuler, axis);
            _roofRotation = Quaternion.Normalize(Quaternion.Euler(zeroedEuler) * BuildFrameBasis.CornerRoofBaseRotation);
        }

        public void SyncFromRotation(Quaternion rotation) 
        {
            _roofRotation = rotation;
        }

        public Quaternion GetRotation() => _roofRotation;

        public Vector3 GetEulerAngles() => _roofRotation.eulerAngles;
    }
}
