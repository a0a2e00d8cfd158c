/*
 * Plugin entry point: loads config, then on clients initializes each build subsystem before
 * applying every Harmony patch in the assembly. Teardown reverses this, unpatching first and then
 * cleaning up subsystems. Logging helpers gate output on config log levels.
 */
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;
using Jotunn.Managers;
using QuaraVel.Configuration;
using QuaraVel.Core.Input;
using QuaraVel.Core.Camera;
using QuaraVel.Core.Placement;
using QuaraVel.Core.State;
using QuaraVel.Core.UI;
using QuaraVel.Core.UI.Radial;
using QuaraVel.Core.Visuals.Gizmo;
using QuaraVel.Core.Visuals.Grid;
using QuaraVel.Patches;

namespace QuaraVel
{
    /// <summary>
    /// Requires Jotunn and ConditionalConfigSync to load first, and refuses to load alongside the
    /// two listed placement and build camera plugins.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("_shudnal.ConditionalConfigSync", BepInDependency.DependencyFlags.HardDependency)]
    [BepInIncompatibility("Azumatt_and_ValheimPlusDevs.PerfectPlacement")]
    [BepInIncompatibility("Azumatt.BuildCameraCHE")]
    public class Plugin : BaseUnityPlugin {
        // Mod Identity
        public const string ModGUID = "brimetix.QuaraVel";
        public const string ModName = "QuaraVel";
        public const string ModVersion = "2.3.0";

        // Plugin Metadata
        public const string MinimumCompatibleVersion = "2.0.0";

        /// <summary>
        /// Kept so OnDestroy can remove exactly the patches this plugin applied.
        /// </summary>
        private Harmony _harmony;

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private void Awake() {
            Log = Logger;

            // Configuration
            ModConfig.Initialize(Config);
            // Created for its side effect; the instance is not stored.
            new ConfigFileWatcher(Config, 1000L);

            // Never run client-side systems on a dedicated server.
            if (GUIManager.IsHeadless())
                return;

            // Every subsystem is initialized before patching, so no hook can fire into an
            // uninitialized system.
            BuildActions.RegisterButtons();
            HudTheme.Initialize();
            HudKeybindFormatter.Initialize();
            GamepadChordLayer.Initialize();
            BuildRadialMenu.Initialize();
            BuildStateManager.Initialize();
            PlacementGhostController.Initialize();
            BuildCameraRig.Initialize();
            GizmoRendering.Initialize();
            HudManager.Initialize();
            // Apply all Harmony patches
            _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), ModGUID);

            Log.LogInfo($"{ModName} v{ModVersion} initialized.");
        }

        /// <summary>
        /// Mirrors the headless early return in Awake, since nothing was set up there on a
        /// dedicated server.
        /// </summary>
        private void OnDestroy() {
            if (GUIManager.IsHeadless())
                return;
            // Unpatching comes first so no game hook runs into systems while they are being torn
            // down; the build session is reset before the controller itself is cleaned up.
            _harmony?.UnpatchSelf();
            PlacementGhostController.ResetBuildSession();
            PlacementGhostController.Cleanup();
            HudManager.Cleanup();
            HudKeybindFormatter.Cleanup();
            GamepadChordLayer.Cleanup();
            HudTheme.Cleanup();
            GizmoRendering.Cleanup();
            GridOverlayRenderer.Cleanup();
            BuildCameraRig.Cleanup();
            BuildStateManager.Cleanup();
        }

        /// <summary>
        /// Emitted only when the config enables info logging.
        /// </summary>
        internal static void LogInfo(string message) {
            if (ModConfig.IsInfoLogging) Log.LogInfo(message);
        }

        /// <summary>
        /// Debug lines also go out at info level, marked with a [DEBUG] prefix, and only when debug
        /// logging is enabled.
        /// </summary>
        internal static void LogDebug(string message) {
            if (ModConfig.IsDebugLogging) Log.LogInfo($"[DEBUG] {message}");
        }
    }
}
