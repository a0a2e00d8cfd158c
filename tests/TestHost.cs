// The tests' way in: one host (the same code as example/) loads the plug-in once for the whole run,
// since Harmony patches are process-wide; each test gets a fresh world and default settings.
using System;
using System.IO;
using BepInEx.Configuration;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaraVel.Tests
{
    public static class TestHost
    {
        private static Host _host;

        public static string Root { get; } = Path.Combine(Path.GetTempPath(), "quaravel-tests-" + Environment.ProcessId);

        /// <summary>The loaded host with a new world, default settings and the local player set.</summary>
        public static Host Fresh()
        {
            if (_host == null)
            {
                Directory.CreateDirectory(Root);
                BepInEx.Logging.ManualLogSource.Output = TextWriter.Null;
                _host = new Host(false, TextWriter.Null);
                _host.Start(Root);
                return _host;
            }

            foreach (var pair in _host.Plugin.Config)
            {
                pair.Value.BoxedValue = pair.Value.DefaultValue;
            }

            EngineLoop.DestroyAll();
            _host.World = World.Build();
            _host.EnterWorld();
            return _host;
        }

        public static ConfigEntry<T> Setting<T>(this Host host, string section, string key) =>
            (ConfigEntry<T>)host.Plugin.Config[section, key];
    }
}
