using UnityEngine;

namespace QuaraVel.Utilities;

public static class MathUtils {
    /// <summary>
    ///     Valheim save/replication quantizes piece euler angles to half-degree steps (Utils.QuantizeHalfDegrees).
    ///     Ghost preview must match so saved and placed rotations round-trip.
    /// </summary>
    public const float SavedRotationStep = 0.5f;

    /// <summary>
    /// Rounds to the nearest multiple of step: 37.3 with step 5 gives 35. A zero step yields a
    /// non-finite result.
    /// </summary>
    public static float SnapScalar(float value, float step) {
        return Mathf.Round(value / step) * step;
    }

    /// <summary>
    /// The game helper returns counts of half-degree steps; multiplying by SavedRotationStep
    /// converts them back to degrees.
    /// </summary>
    public static Vector3 SnapEulerToSaveGrid(Vector3 eulerAngles) {
        return new Vector3(
            Utils.QuantizeHalfDegrees(eulerAngles.x) * SavedRotationStep,
            Utils.QuantizeHalfDegrees(eulerAngles.y) * SavedRotationStep,
            Utils.QuantizeHalfDegrees(eulerAngles.z) * SavedRotationStep
        );
    }

    public static string FormatEulerPlain(Vector3 euler) {
        return $"({euler.x:0.#} deg, {euler.y:0.#} deg, {euler.z:0.#} deg)";
    }
}
