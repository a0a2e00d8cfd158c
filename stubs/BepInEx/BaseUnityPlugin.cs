// Stand-in for BepInEx's BaseUnityPlugin: the plug-in component, with its config file and log source.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// Reads the [BepInPlugin] attribute of the concrete type, opens
        /// &lt;Paths.ConfigPath&gt;/&lt;GUID&gt;.cfg and names the log source after the plug-in.
        /// </summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
            {
                throw new InvalidOperationException(
                    "Plug-in type " + GetType().FullName + " has no [BepInPlugin] attribute.");
            }

            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}
