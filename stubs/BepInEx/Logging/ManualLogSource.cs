// Stand-in for BepInEx's ManualLogSource: writes "[Level  :Source] text" lines and raises Logged.
using System;
using System.IO;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private static TextWriter _output;
        private static bool _outputSet;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>
        /// Where every source writes. Until set, the current System.Console.Out; set to null to
        /// silence the output (Logged is still raised).
        /// </summary>
        public static TextWriter Output
        {
            get => _outputSet ? _output : System.Console.Out;
            set
            {
                _output = value;
                _outputSet = true;
            }
        }

        /// <summary>Raised after every message any source logs.</summary>
        public static event Action<ManualLogSource, LogLevel, object> Logged;

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            TextWriter output = Output;
            if (output != null)
            {
                output.WriteLine("[" + level.ToString().PadRight(7) + ":" + SourceName + "] " + data);
            }

            Logged?.Invoke(this, level, data);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
