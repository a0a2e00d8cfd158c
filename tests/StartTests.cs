/*
 * Tests the mod in two ways: in-process, feeding input lines to a fresh TestHost and checking the
 * placement ghost and the new instance; and out-of-process, starting the host assembly with
 * --server in its own folder under TestHost.Root and reading its console output.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class StartTests
    {
        [Fact]
        public void InputLinesToggleTurnAndPlaceThroughTheHost()
        {
            var host = TestHost.Fresh();
            // Baseline count, so the later check demands exactly one new instance whatever the
            // fresh host already holds.
            int placed = ZNetScene.instance.GetInstances().Count;

            host.RunLine("F6");
            Assert.Equal("Precision Mode: OFF", MessageHud.instance.m_messages.Last().Text);
            host.RunLine("5x");
            host.RunLine("wheel=1");
            Transform ghost = host.Player.m_placementGhost.transform;
            Assert.Equal(22.5f, ghost.eulerAngles.y, 3);
            // Captured before clicking so the placed object can be compared with where the ghost
            // stood.
            Vector3 at = ghost.position;
            host.RunLine("Mouse0");

            var views = ZNetScene.instance.GetInstances();
            Assert.Equal(placed + 1, views.Count);
            Assert.Equal(at, views.Last().transform.position);
            Assert.Equal(22.5f, views.Last().transform.eulerAngles.y, 3);
        }

        [Fact]
        public void ServerStartLoadsTheConfigOnly()
        {
            string dir = Path.Combine(TestHost.Root, "server");
            Directory.CreateDirectory(dir);
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Example.Host).Assembly.Location}\" --server")
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using Process process = Process.Start(start);
            process.StandardInput.WriteLine("F6");
            // Closing input ends the stream, so ReadToEnd can finish once the process exits.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("dedicated server: config loaded", output);
            Assert.DoesNotContain("initialized", output);
            Assert.True(File.Exists(Path.Combine(dir, "BepInEx", "config", Plugin.ModGUID + ".cfg")));
        }
    }
}
