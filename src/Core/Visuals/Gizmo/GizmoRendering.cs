/*
 * Keeps at most one GizmoController on the local player and keeps it in step with the gizmo style
 * setting, the precision enable setting and the build state's precision mode. Initialize
 * subscribes the handlers, and a settings change either destroys the controller, restyles an
 * existing one, or adds one through EnsureController. RegisterController is the only place in this
 * class that stores a controller, and UnregisterController is the only place that clears one
 * without destroying it. A precision-mode change only flips enabled, so the controller can exist
 * while switched off. CreateTheme maps a style to a new renderer.
 */
using System;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Core.Visuals.Gizmo.Themes.Solid;
using QuaraVel.Core.Visuals.Gizmo.Themes.Wireframe;

namespace QuaraVel.Core.Visuals.Gizmo;

/// <summary>Single entry point for gizmo lifecycle, controller binding, and renderer selection.</summary>
public static class GizmoRendering
{
    /// <summary>
    /// The last registered controller; Unity's overloaded truth test treats a destroyed component
    /// as false, so the checks below also catch one destroyed elsewhere.
    /// </summary>
    private static GizmoController? _controller;

    /// <summary>Subscribes to renderer, precision enable, and precision-mode changes.</summary>
    public static void Initialize()
    {
        // Unsubscribing first means a repeated Initialize leaves exactly one subscription per
        // event, since removing a handler that was never added does nothing.
        Cleanup();

        ModConfig.Build.GizmoRendererStyle.SettingChanged += OnRendererSettingChanged;
        ModConfig.General.EnablePrecision.SettingChanged += OnRendererSettingChanged;
        BuildStateManager.PrecisionModeChanged += OnPrecisionModeChanged;
    }

    /// <summary>Unsubscribes from configuration and destroys the visualizer.</summary>
    public static void Cleanup()
    {
        ModConfig.Build.GizmoRendererStyle.SettingChanged -= OnRendererSettingChanged;
        ModConfig.General.EnablePrecision.SettingChanged -= OnRendererSettingChanged;
        BuildStateManager.PrecisionModeChanged -= OnPrecisionModeChanged;

        DestroyController();
    }

    /// <summary>
    ///     Adds or refreshes the build-only visualizer component on the local player.
    /// </summary>
    public static void EnsureController(Player player)
    {
        // When the style is Disabled or precision is off, nothing is added, and an existing
        // controller is left untouched.
        if (ModConfig.Build.GizmoRendererStyle.Value == GizmoStyle.Disabled ||
            !ModConfig.General.EnablePrecision.Value) return;

        // Reuses a controller already on the player, so repeated calls never stack components.
        if (!player.TryGetComponent(out GizmoController controller))
            controller = player.gameObject.AddComponent<GizmoController>();

        // The controller is created even outside precision mode but stays disabled until precision
        // mode is active.
        controller.enabled = BuildStateManager.IsPrecisionModeActive;
    }

    /// <summary>Creates the renderer for the requested style, or null when disabled.</summary>
    public static IGizmoRenderer? CreateTheme(GizmoStyle style) => style switch
    {
        GizmoStyle.ProceduralWireframe => new WireframeGizmoRenderer(),
        GizmoStyle.Solid => new SolidGizmoRenderer(),
        _ => null
    };

    internal static void RegisterController(GizmoController controller)
    {
        _controller = controller;
    }

    internal static void UnregisterController(GizmoController controller)
    {
        // Clears only when it is the same instance, so an older controller unregistering late
        // cannot drop a newer one.
        if (_controller == controller) _controller = null;
    }

    private static void DestroyController()
    {
        if (_controller)
        {
            // Destroys only the component; the player object it sits on survives.
            UnityEngine.Object.Destroy(_controller);
            _controller = null;
        }
    }

    private static void OnRendererSettingChanged(object? sender, EventArgs eventArgs)
    {
        var style = ModConfig.Build.GizmoRendererStyle.Value;

        if (style == GizmoStyle.Disabled || !ModConfig.General.EnablePrecision.Value)
        {
            DestroyController();
            return;
        }

        // An existing controller is restyled in place rather than destroyed and recreated.
        if (_controller)
        {
            _controller.SetStyle(style);
            _controller.enabled = BuildStateManager.IsPrecisionModeActive;
            return;
        }

        var player = Player.m_localPlayer;
        // With no local player yet, nothing is created here.
        if (player) EnsureController(player);
    }

    private static void OnPrecisionModeChanged(bool active)
    {
        // Never creates a controller; with none registered, the change is ignored.
        if (_controller) _controller.enabled = active;
    }
}
