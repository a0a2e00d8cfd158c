/*
 * Checks three results of plugin start-up against a fresh test host. Every Harmony patch method
 * declared in the patches namespace must be applied under the plugin's ID. The config file on disk
 * must hold every bound entry with its current value. Each build action that has a key must be
 * registered as a game input button with its default binding.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using QuaraVel.Core.Input;
using Xunit;

namespace QuaraVel.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeAppliesEveryPatchWritesTheConfigAndRegistersTheButtons()
        {
            var host = TestHost.Fresh();

            // Patch methods are gathered from every patched target, and only those whose owner is
            // the plugin's ID are kept.
            var applied = new HashSet<MethodInfo>();
            foreach (MethodBase target in Harmony.GetAllPatchedMethods())
            {
                HarmonyLib.Patches info = Harmony.GetPatchInfo(target);
                foreach (Patch patch in info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                {
                    if (patch.owner == Plugin.ModGUID) applied.Add(patch.PatchMethod);
                }
            }

            var declared = typeof(Plugin).Assembly.GetTypes()
                .Where(t => t.Namespace == "QuaraVel.Patches")
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttributes().Any(a => a is HarmonyPrefix || a is HarmonyPostfix || a is HarmonyTranspiler || a is HarmonyFinalizer))
                .ToList();
            // This stops the reflection query from matching nothing, which would let the next
            // check pass vacuously.
            Assert.True(declared.Count > 30);
            // Unapplied patches are listed by type and method name, so a failure names them.
            Assert.Empty(declared.Where(m => !applied.Contains(m)).Select(m => m.DeclaringType.Name + "." + m.Name));

            string file = File.ReadAllText(host.Plugin.Config.ConfigFilePath);
            Assert.Contains("[General]", file);
            foreach (var pair in host.Plugin.Config)
            {
                Assert.Contains($"[{pair.Key.Section}]", file);
                // Carriage returns are stripped so either line ending passes. The leading newline
                // makes the key match only at the start of a line.
                Assert.Contains($"\n{pair.Key.Key} = {pair.Value.GetSerializedValue()}", file.Replace("\r", ""));
            }

            var keyed = BuildActions.All.Where(a => a.HasKey).ToList();
            Assert.Contains(keyed, a => a.Name == "TogglePrecisionMode");
            foreach (BuildAction action in keyed)
            {
                Assert.Equal(ZInput.PathOfKey(action.DefaultKey), ZInput.instance.m_buttons[action.Name].GetActionPath(true));
            }
        }
    }
}
