/*
 * Prefers the GameCamera's own camera when both exist, otherwise Camera.main.
 */
using UnityEngine;

namespace QuaraVel.Utilities;

public static class CameraUtils {
    public static Camera GetActiveCamera() {
        return GameCamera.instance && GameCamera.instance.m_camera ? GameCamera.instance.m_camera : Camera.main;
    }
}
