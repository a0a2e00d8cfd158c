/*
 * Shared orientation helpers for placement: a fixed 45° yaw offset for corner-roof pieces with its
 * inverse, a name test that classifies corner-roof prefabs, and functions that turn a piece
 * rotation into gizmo and translation bases. When roof mode is in effect, the gizmo basis removes
 * the offset. Translation axes follow that basis only in the local translation frame; otherwise
 * they are the world axes.
 */
using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Placement 
{
    public static class BuildFrameBasis 
    {
        /// <summary>
        /// The offset is right-multiplied onto a rotation to add it, and InverseCornerRoofRotation
        /// removes it again, since their product is identity.
        /// </summary>
        public static readonly Quaternion CornerRoofBaseRotation = Quaternion.Euler(0f, 45f, 0f);
        public static readonly Quaternion InverseCornerRoofRotation = Quaternion.Euler(0f, -45f, 0f);

        public static bool IsCornerRoofPrefab(string prefabName) 
        {
            if (string.IsNullOrEmpty(prefabName)) 
            {
                return false;
            }
            
            // This is a case-insensitive substring test that needs both words in any order:
            // "Corner_Roof_A" matches, while "roof_top" does not.
            return prefabName.IndexOf("roof", System.StringComparison.OrdinalIgnoreCase) >= 0 
                && prefabName.IndexOf("corner", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static Quaternion ResolveGizmoBasis(Quaternion pieceRotation) 
        {
            if (!BuildStateManager.IsRoofModeEffective) 
            {
                return pieceRotation;
            }

            // Right-multiplying strips the offset. For example, a piece at yaw 45° yields
            // identity.
            return pieceRotation * InverseCornerRoofRotation;
        }

        public static (Vector3 Right, Vector3 Up, Vector3 Forward) ResolveTranslationAxes(Quaternion pieceRotation) 
        {
            if (BuildStateManager.ActiveTranslationFrame == TranslationFrame.Local) 
            {
                Quaternion gizmoBasis = ResolveGizmoBasis(pieceRotation);
                return (gizmoBasis * Vector3.right, gizmoBasis * Vector3.up, gizmoBasis * Vector3.forward);
            }

            return (Vector3.right, Vector3.up, Vector3.forward);
        }

        public static Vector3 ZeroAxis(Vector3 angles, RotationAxis axis) 
        {
            // The axis value is a flag set, so each selected component is cleared: (10, 20, 30)
            // with Pitch and Roll gives (0, 20, 0).
            if ((axis & RotationAxis.Pitch) != 0) angles.x = 0f;
            if ((axis & RotationAxis.Yaw) != 0) angles.y = 0f;
            if ((axis & RotationAxis.Roll) != 0) angles.z = 0f;
            return angles;
        }
    }
}
