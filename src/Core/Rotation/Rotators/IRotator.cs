using QuaraVel.Core.State;
using UnityEngine;

namespace QuaraVel.Core.Rotation.Rotators;

/// <summary>
/// Provides a unified abstraction layer for world and local rotation frames.
/// </summary>
public interface IRotator
{
    /// <summary>
    /// Gets the display name of the rotation frame.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Rotates around the specified axis by the given angle.
    /// </summary>
    void Rotate(Vector3 axis, float angle);

    /// <summary>
    /// Restores the base rotation: identity, or the 45 degree yaw base for the roof rotator.
    /// </summary>
    void ResetRotation();

    /// <summary>
    /// Zeroes the Euler components of the given axes.
    /// </summary>
    void ResetAxis(RotationAxis axis);

    /// <summary>
    /// Sets the internal rotation frame to match the specified absolute rotation.
    /// </summary>
    void SyncFromRotation(Quaternion rotation);

    /// <summary>
    /// Evaluates and returns the current accumulated rotation.
    /// </summary>
    Quaternion GetRotation();

    /// <summary>
    /// Evaluates and returns the current Euler angles.
    /// </summary>
    Vector3 GetEulerAngles();
}
