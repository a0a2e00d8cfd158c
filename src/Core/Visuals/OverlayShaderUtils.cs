using UnityEngine;

namespace QuaraVel.Core.Visuals;

internal static class OverlayShaderUtils {
    /// <summary>
    ///     Finds an unlit vertex-color shader for overlays, trying a few built-in shaders in order.
    /// </summary>
    public static Shader FindUnlitVertexColorShader() {
        // Shader.Find only finds shaders included in the build, so each candidate is tried in
        // turn.
        Shader shader = Shader.Find("Sprites/Default");
        if (shader != null) return shader;
        shader = Shader.Find("Hidden/Internal-Colored");
        if (shader != null) return shader;
        shader = Shader.Find("UI/Default");
        if (shader != null) return shader;
        // Null when none of the three shaders is available; callers must handle it.
        return null;
    }
}
