// Stand-in for Jotunn's ConfigFileWatcher: reloads a ConfigFile when its file changes on disk.
using System;
using System.Diagnostics;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Utils
{
    /// <summary>
    /// Polls the file every reloadDelay milliseconds of real time from the engine loop (a hidden
    /// GameObject kept across scene loads) and calls Reload when its write time or length changed.
    /// Writes made by the ConfigFile's own Save do not count as changes.
    /// </summary>
    public class ConfigFileWatcher
    {
        private readonly Stopwatch _sinceCheck = Stopwatch.StartNew();
        private DateTime _writeTimeUtc;
        private long _length;

        public ConfigFileWatcher(ConfigFile config, long reloadDelay = 1000)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            ReloadDelay = reloadDelay;
            ReadFileState(out _writeTimeUtc, out _length);

            var host = new GameObject("ConfigFileWatcher " + Path.GetFileName(config.ConfigFilePath));
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            host.AddComponent<ConfigFileWatcherPoller>().Watcher = this;
        }

        public ConfigFile Config { get; }

        /// <summary>Milliseconds between checks.</summary>
        public long ReloadDelay { get; }

        /// <summary>Called every frame by the poller; checks once ReloadDelay has passed.</summary>
        internal void Poll()
        {
            if (_sinceCheck.ElapsedMilliseconds < ReloadDelay)
            {
                return;
            }

            _sinceCheck.Restart();
            ReadFileState(out DateTime writeTimeUtc, out long length);
            if (length < 0 || (writeTimeUtc == _writeTimeUtc && length == _length))
            {
                return;
            }

            _writeTimeUtc = writeTimeUtc;
            _length = length;
            if (writeTimeUtc == Config.LastSavedWriteTimeUtc && length == Config.LastSavedLength)
            {
                return;
            }

            Config.Reload();
        }

        /// <summary>Length -1 when the file does not exist.</summary>
        private void ReadFileState(out DateTime writeTimeUtc, out long length)
        {
            var file = new FileInfo(Config.ConfigFilePath);
            if (!file.Exists)
            {
                writeTimeUtc = default;
                length = -1;
                return;
            }

            writeTimeUtc = file.LastWriteTimeUtc;
            length = file.Length;
        }
    }

    /// <summary>The component whose Update drives a ConfigFileWatcher.</summary>
    public class ConfigFileWatcherPoller : MonoBehaviour
    {
        internal ConfigFileWatcher Watcher;

        private void Update()
        {
            Watcher?.Poll();
        }
    }
}
