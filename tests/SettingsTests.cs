/*
 * Checks the plugin's configuration and lifecycle: how the cfg file is written and reloaded,
 * ConfigSync registration, log-level gating, feature switches, the start and end of a building
 * session, a dedicated server and unloading. Some tests run in-process on TestHost. Others start
 * the example host assembly under dotnet in its own working directory, feed it a script on
 * standard input, close that input, and read all of its output. The Unloaded line is the last
 * thing that process prints when the plugin is torn down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Core.Visuals.Gizmo;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Printed at teardown, with counts showing no patches or components are left.
        /// </summary>
        private const string Unloaded = "plug-in unloaded: 0 patches and 0 plug-in components left";

        [Fact]
        public void ConfigFileIsWrittenInBindingOrderWithDefaultsAndValuesInRangeAndAgainOnChange()
        {
            string dir = Path.Combine(TestHost.Root, "cfg-start");
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            // The file is seeded with RotationStepFine 20 and DefaultGridSize 3. After one run
            // these are stored as 15 and 0.5, and the missing keys such as EnableMod are filled
            // with their defaults.
            File.WriteAllText(CfgPath(dir), "[Precision Settings]\nRotationStepFine = 20\n[Grid Settings]\nDefaultGridSize = 3\n");
            Assert.Contains(Unloaded, Finish(Start(dir, ""), "\n"));

            string file = File.ReadAllText(CfgPath(dir));
            Assert.Contains("\nRotationStepFine = 15\n", file);
            Assert.Contains("\nDefaultGridSize = 0.5\n", file);
            Assert.Contains("\nEnableMod = true\n", file);
            // Section headers appear in the order the settings are bound.
            Assert.Equal(new[]
                {
                    "General", "Precision Settings", "Gizmo Settings", "Grid Settings", "Build Camera", "Build Camera Light",
                    "Build Camera Extras", "HUD & Info Panels", "Global Panel", "Global Panel Legend", "Precision Panel",
                    "Precision Panel Legend", "Hover Panel", "Placement Panel", "Keyboard & Mouse Bindings", "Gamepad Bindings", "HUD Colors",
                },
                Regex.Matches(file, @"^\[(.+)\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
            var host = TestHost.Fresh();
            // Key lines in the file match the order of the in-process Config.Keys.
            Assert.Equal(host.Plugin.Config.Keys.Select(k => k.Key),
                Regex.Matches(file, @"^(\w+) = ", RegexOptions.Multiline).Select(m => m.Groups[1].Value));

            // Setting 8 is stored as 4, and the file is rewritten at once, without waiting for a
            // save.
            host.Setting<float>("Gizmo Settings", "GizmoScale").Value = 8f;
            Assert.Contains("\nGizmoScale = 4\n", File.ReadAllText(host.Plugin.Config.ConfigFilePath));
        }

        [Fact]
        public void EditingTheFileWhileRunningChangesTheNextFrames()
        {
            var host = TestHost.Fresh();
            // Y turns grid snap on before the file changes.
            host.RunLine("Y");
            Assert.True(BuildStateManager.IsGridSnapActive);
            string path = host.Plugin.Config.ConfigFilePath;
            File.WriteAllText(path, File.ReadAllText(path)
                .Replace("\nRotationStepFine = 7.5\n", "\nRotationStepFine = 20\n")
                .Replace("\nSelectPitchAxisKey = J\n", "\nSelectPitchAxisKey = G\n")
                .Replace("\nGizmoRendererStyle = Solid\n", "\nGizmoRendererStyle = ProceduralWireframe\n")
                .Replace("\nEnableGrid = true\n", "\nEnableGrid = false\n"));

            // After the wait, one reload applies all four edits: EnableGrid false turns snap off,
            // and the wireframe style draws ring meshes.
            host.RunLine("wait=1100");
            Assert.False(BuildStateManager.IsGridSnapActive);
            Assert.Contains(Graphics.Calls, c => c.mesh.name.StartsWith("MBH_WireframeRing"));
            // The rewritten file holds 15 for RotationStepFine, and one wheel notch turns the
            // ghost by that 15.
            Assert.Contains("\nRotationStepFine = 15\n", File.ReadAllText(path));
            host.RunLine("wheel=1");
            // The rebound pitch key G selects pitch and is shown in the Precision panel.
            host.RunLine("G");
            Assert.Equal(15f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
            Assert.Equal(RotationAxis.Pitch, BuildStateManager.ActiveAxis);
            Assert.Matches(@"Pitch Axis:\W+G\W", PanelText("MBH_PrecisionInfoPanel"));
            Assert.DoesNotContain("Grid Snap", PanelText("MBH_GlobalInfoPanel"));
            host.RunLine("Y");
            Assert.False(BuildStateManager.IsGridSnapActive);
        }

        [Fact]
        public void EveryEntryIsRegisteredWithConfigSyncInItsMode()
        {
            var host = TestHost.Fresh();
            var sync = ModConfig.ConfigSync;

            // The tuple puts the display name and both versions into a single assertion.
            Assert.Equal(("QuaraVel", "2.3.0", "2.0.0"), (sync.DisplayName, sync.CurrentVersion, sync.MinimumRequiredVersion));
            // Every config entry is registered, in the config's own order.
            Assert.Equal(host.Plugin.Config.Select(p => p.Value), sync.Entries.Select(e => e.Entry));
            string Mode(string section, string key)
            {
                var record = sync.Entries.Single(e => e.Entry == host.Plugin.Config[section, key]);
                // Formats an entry as "Mode Synchronized", for example "Server True".
                return $"{record.Mode} {record.Synchronized}";
            }

            Assert.Equal("Server True", Mode("General", "EnableMod"));
            Assert.Equal("Server False", Mode("Precision Settings", "RotationStepFine"));
            Assert.StartsWith("Client", Mode("General", "LoggingLevel"));
            Assert.StartsWith("Client", Mode("Keyboard & Mouse Bindings", "TogglePrecisionModeKey"));
        }

        [Fact]
        public void LoggingLevelGatesTheInfoAndDebugLines()
        {
            var host = TestHost.Fresh();
            var level = host.Setting<ModLogLevel>("General", "LoggingLevel");
            var lines = new List<string>();
            // Captures only Info-level lines. The handler is attached to a static event and
            // removed in finally, so it does not leak into other tests.
            Action<ManualLogSource, LogLevel, object> logged = (source, logLevel, data) =>
            {
                if (logLevel == LogLevel.Info) lines.Add(data.ToString());
            };
            ManualLogSource.Logged += logged;
            try
            {
                // Each call sets the level, clears the buffer and toggles the build camera with
                // one press.
                string Toggle(ModLogLevel value)
                {
                    level.Value = value;
                    lines.Clear();
                    host.RunLine("B");
                    host.RunLine("");
                    return string.Join("\n", lines);
                }

                // The toggles alternate the camera: the first call (None) activates it with
                // nothing logged, the Info call deactivates it and logs without debug lines, and
                // the Debug call activates it and includes the debug line.
                Assert.Equal("", Toggle(ModLogLevel.None));
                string info = Toggle(ModLogLevel.Info);
                Assert.Contains("Build Camera deactivated", info);
                Assert.DoesNotContain("[DEBUG]", info);
                string debug = Toggle(ModLogLevel.Debug);
                Assert.Contains("Build Camera activated", debug);
                Assert.Contains("[DEBUG] [BuildStateManager] Build Camera toggled: True", debug);
            }
            finally
            {
                ManualLogSource.Logged -= logged;
            }
        }

        [Fact]
        public void FeatureSwitchesResetTheSessionAndStopAndRestartTheirSystems()
        {
            var host = TestHost.Fresh();
            var grid = host.Setting<bool>("General", "EnableGrid");
            var precision = host.Setting<bool>("General", "EnablePrecision");
            // F7 freezes the ghost and U draws the grid overlay.
            host.RunLine("F7");
            host.RunLine("U");
            Assert.Equal(PlacementEditState.GhostFrozen, BuildStateManager.EditState);
            Assert.Contains(Graphics.Calls, c => c.mesh.name.EndsWith("GridOverlayMesh"));

            // Switching the grid off resets the edit state at once and stops drawing the overlay.
            // Switching it back on restores the overlay after a frame.
            grid.Value = false;
            Assert.Equal(PlacementEditState.Normal, BuildStateManager.EditState);
            host.RunLine("U");
            Assert.DoesNotContain(Graphics.Calls, c => c.mesh.name.EndsWith("GridOverlayMesh"));
            grid.Value = true;
            host.RunLine("");
            host.RunLine("U");
            Assert.Contains(Graphics.Calls, c => c.mesh.name.EndsWith("GridOverlayMesh"));

            // Switching precision off removes the GizmoController and makes F6 post nothing.
            // Switching it on adds the controller back at once.
            precision.Value = false;
            host.RunLine("F6");
            Assert.False(host.Player.GetComponent<GizmoController>());
            Assert.DoesNotContain(MessageHud.instance.m_messages, m => m.Text.StartsWith("Precision Mode"));
            precision.Value = true;
            Assert.True(host.Player.GetComponent<GizmoController>());
            host.RunLine("");
            host.RunLine("F6");
            Assert.Equal("Precision Mode: OFF", MessageHud.instance.m_messages.Last().Text);
        }

        [Fact]
        public void SetLocalPlayerStartsTheSessionWhichLeavingDeathTeleportAndDestroyEnd()
        {
            var host = TestHost.Fresh();
            // Defaults are applied when SetLocalPlayer starts the session. F6 then turns precision
            // on, because its default was off.
            host.Setting<bool>("Precision Settings", "EnablePrecisionModeByDefault").Value = false;
            host.Setting<bool>("Precision Settings", "EnableRoofModeByDefault").Value = true;
            host.Player.SetLocalPlayer();
            Assert.False(BuildStateManager.IsPrecisionModeActive);
            Assert.True(BuildStateManager.IsRoofModeActive);

            host.RunLine("F6");
            // Unequipping, teleporting and dying each end a frozen edit but keep precision on. The
            // hammer is equipped again before the next pass.
            foreach (string end in new[] { "equip=none", "teleport", "die" })
            {
                host.RunLine("F7");
                Assert.Equal(PlacementEditState.GhostFrozen, BuildStateManager.EditState);
                host.RunLine(end);
                Assert.Equal(PlacementEditState.Normal, BuildStateManager.EditState);
                Assert.True(BuildStateManager.IsPrecisionModeActive);
                host.RunLine("equip=hammer");
                host.RunLine("30x");
            }

            // Destroying a different Player does not end this session.
            UnityEngine.Object.DestroyImmediate(new GameObject("Other").AddComponent<Player>().gameObject);
            Assert.True(BuildStateManager.IsPrecisionModeActive);
            foreach (bool precisionByDefault in new[] { false, true })
            {
                host.Setting<bool>("Precision Settings", "EnablePrecisionModeByDefault").Value = precisionByDefault;
                // The bracket doubles the step multiplier to 2. Death and respawn give a new
                // player, reset the multiplier to 1 and reapply the precision default.
                host.RunLine("]");
                Assert.Equal(2f, BuildStateManager.StepMultiplier);
                Player dead = host.Player;
                host.RunLine("die");
                host.RunLine("respawn");
                host.RunLine("3x");
                Assert.False(dead);
                Assert.Equal(precisionByDefault, BuildStateManager.IsPrecisionModeActive);
                Assert.Equal(1f, BuildStateManager.StepMultiplier);
                Transform ghost = host.Player.m_placementGhost.transform;
                Assert.True(ghost.gameObject.activeSelf);
                // The solid yaw ring is drawn at the new ghost's position only when precision is
                // on.
                Assert.Equal(precisionByDefault, Graphics.Calls.Any(c => c.mesh.name == "MBH_SolidRing_Y" && (Vector3)c.matrix.GetColumn(3) == ghost.position));
                host.RunLine("F6");
            }
        }

        [Fact]
        public void DedicatedServerLoadsAndWatchesTheConfigAndStartsNothingElse()
        {
            string dir = Path.Combine(TestHost.Root, "server-watch");
            using Process process = Start(dir, "--server");
            // An empty line lets the server start. The loaded-config text may fall on either of
            // the first two output lines.
            process.StandardInput.WriteLine();
            Assert.Contains("dedicated server: config loaded, ", process.StandardOutput.ReadLine() + process.StandardOutput.ReadLine());
            string path = CfgPath(dir);
            // GizmoScale 12.5 written while the server runs is stored back as 4 after the reload
            // wait.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\nGizmoScale = 1\n", "\nGizmoScale = 12.5\n"));

            string output = Finish(process, "wait=1100\n\n");
            Assert.Contains("\nGizmoScale = 4\n", File.ReadAllText(path));
            Assert.Contains(Unloaded, output);
        }

        [Fact]
        public void UnloadingRemovesEveryPatchAndEverySystem()
        {
            // Turns the overlay on and activates the build camera. Closing input then unloads,
            // which deactivates the camera before the final line.
            string output = Finish(Start(Path.Combine(TestHost.Root, "unload"), ""), "U\nB\n");
            Assert.Contains("message TopLeft: Grid Overlay: ON", output);
            Assert.Contains("Build Camera activated", output);
            Assert.EndsWith("Build Camera deactivated. Camera returned to player.\n" + Unloaded, output.TrimEnd());
        }

        private static string CfgPath(string dir) => Path.Combine(dir, "BepInEx", "config", Plugin.ModGUID + ".cfg");

        private static string PanelText(string name) =>
            Example.Screen.PanelText(Example.Screen.FindPanel(Hud.instance.transform, name).transform);

        private static Process Start(string dir, string arguments)
        {
            Directory.CreateDirectory(dir);
            // The working directory is dir, so the process's config file is created at
            // CfgPath(dir).
            return Process.Start(new ProcessStartInfo("dotnet", $"\"{typeof(Example.Host).Assembly.Location}\" {arguments}")
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true,
            });
        }

        private static string Finish(Process process, string input)
        {
            process.StandardInput.Write(input);
            // Closing input signals the end of the script. Output is read to the end before
            // WaitForExit, so a full output pipe cannot stall the child while the test waits.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
