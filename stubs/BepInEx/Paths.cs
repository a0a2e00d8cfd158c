// Stand-in for BepInEx's Paths: only the folder the plug-in configuration files live in.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>Folder of the plug-in .cfg files; the host may point it elsewhere.</summary>
        public static string ConfigPath { get; set; } =
            Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
