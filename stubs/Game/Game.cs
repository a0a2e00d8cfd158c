// Stand-in for the game's start-up glue: which game classes the host drives itself, and the game's
// stable string hash (a name hash that stays the same between runs, used for prefabs and ZDO keys).
using UnityEngine;

/// <summary>
/// Host-facing helpers for the game stand-ins.
/// </summary>
public static class Game
{
    /// <summary>
    /// Adds the game classes whose Unity messages the host calls itself (Player.Update,
    /// GameCamera.UpdateCamera, Hud.Update) to <see cref="EngineLoop.HostDriven"/>, so the engine
    /// loop does not run them a second time. Called by the static constructors of those classes as
    /// well, so creating any of them is enough; calling it again is harmless.
    /// </summary>
    public static void RegisterHostDriven()
    {
        EngineLoop.HostDriven.Add(typeof(Player));
        EngineLoop.HostDriven.Add(typeof(GameCamera));
        EngineLoop.HostDriven.Add(typeof(Hud));
    }
}

/// <summary>
/// The game's stable string hash: the same value for the same text in every run.
/// </summary>
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string text)
    {
        // FNV-1a over the UTF-16 code units.
        unchecked
        {
            uint hash = 2166136261u;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    hash ^= text[i];
                    hash *= 16777619u;
                }
            }

            return (int)hash;
        }
    }
}
