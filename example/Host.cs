// Plays the game and BepInEx for the plug-in: opens the config file, builds the world, loads the
// plug-in, then runs one frame per input line in the game's order and prints the screen after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

namespace QuaraVel.Example
{
    public sealed class Host
    {
        /// <summary>
        /// The fixed time step that every frame passes to EngineLoop.BeginFrame and
        /// GameCamera.UpdateCamera. A "wait" token only sleeps the thread and leaves this step
        /// unchanged.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// Punctuation tokens have no KeyCode name that Enum.TryParse could match, so Key looks
        /// here first. For example, "[" maps to KeyCode.LeftBracket.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> CharacterKeys = new Dictionary<string, KeyCode>
        {
            ["-"] = KeyCode.Minus, ["="] = KeyCode.Equals, ["["] = KeyCode.LeftBracket, ["]"] = KeyCode.RightBracket,
            ["\\"] = KeyCode.Backslash, ["/"] = KeyCode.Slash, ["'"] = KeyCode.Quote, [";"] = KeyCode.Semicolon,
        };

        /// <summary>
        /// When true, no world or player is built. Frames only feed keyboard and mouse input and
        /// run behaviours, and Screen prints only the frame header.
        /// </summary>
        public readonly bool Server;
        public readonly Screen Screen;
        public GameObject PluginObject;
        public Plugin Plugin;
        public World World;

        public Host(bool server, TextWriter output)
        {
            Server = server;
            Screen = new Screen(output);
        }

        /// <summary>
        /// Null while no world exists, as in server mode. The player tokens in Frame (look, select,
        /// equip, effect, die, teleport) need a world.
        /// </summary>
        public Player Player => World?.Player;

        /// <summary>Steps 1 to 3 of the start: the config file, the world, the plug-in and the local player.</summary>
        public void Start(string root)
        {
            // BepInEx plug-ins open their config file under Paths.ConfigPath when they are
            // created, so this must be set before LoadPlugin. The line printed next names
            // root/BepInEx/config/<ModGUID>.cfg.
            Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
            Screen.Line("config: " + Path.Combine(Paths.ConfigPath, Plugin.ModGUID + ".cfg"));
            // Set ahead of World.Build and LoadPlugin, so both already see the server flag.
            GUIManager.Headless = Server;
            if (!Server)
            {
                // The world exists before the plug-in loads. Its Hud stays inactive until
                // EnterWorld.
                World = World.Build();
            }

            LoadPlugin();
            if (Server)
            {
                // A server run ends here: EnterWorld never runs, and Player stays null.
                Screen.Line($"dedicated server: config loaded, {Plugin.Config.Count} entries");
                return;
            }

            // Runs only after LoadPlugin, so whatever the plug-in set up is already in place when
            // the HUD activates and the local player is set.
            EnterWorld();
        }

        /// <summary>What BepInEx does at start-up: a kept GameObject carrying the plug-in component.</summary>
        public void LoadPlugin()
        {
            PluginObject = new GameObject("BepInEx_Manager");
            // Marks the object as kept across scene loads; Stop is what destroys it.
            UnityEngine.Object.DontDestroyOnLoad(PluginObject);
            Plugin = PluginObject.AddComponent<Plugin>();
        }

        /// <summary>The game shows the HUD and makes the player the local one.</summary>
        public void EnterWorld()
        {
            World.Hud.gameObject.SetActive(true);
            World.Player.SetLocalPlayer();
            // A zero time step places the camera for the current player without advancing time.
            GameCamera.instance.UpdateCamera(0f);
            // Called last, so messages raised while entering the world are not printed. The first
            // frame's print then lists the whole scene as new.
            Screen.Reset();
        }

        /// <summary>Runs one input line (one frame, or N with "Nx") and prints the screen.</summary>
        public void RunLine(string line)
        {
            // Everything from the first "#" onward is ignored.
            int hash = line.IndexOf('#');
            string[] tokens = (hash >= 0 ? line.Substring(0, hash) : line)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A line that is only a comment runs no frame and prints nothing. A blank line with no
            // "#" still runs one empty frame and prints it.
            if (tokens.Length == 0 && hash >= 0)
            {
                return;
            }

            int repeat = 1;
            // A leading "Nx" repeats the rest of the line. "3x w" runs three frames holding w,
            // then prints once. A bare "x" trims to "", fails TryParse and stays as a key token.
            // "0x" runs no frame but still prints.
            if (tokens.Length > 0 && tokens[0].EndsWith("x") && int.TryParse(tokens[0].TrimEnd('x'), out int n))
            {
                repeat = n;
                tokens = tokens.Skip(1).ToArray();
            }

            for (int i = 0; i < repeat; i++)
            {
                Frame(tokens);
            }

            // Prints once after all repeats, so the frames in between are never shown.
            Screen.Print(this);
        }

        /// <summary>One frame in the game's order, with the tokens of one input line held.</summary>
        public void Frame(params string[] tokens)
        {
            // Tokens are read first. Look, select, equip, effect, die, respawn, teleport and wait
            // act at once, in token order, before this frame's input is set and before anything
            // updates.
            var keys = new List<KeyCode>();
            var pads = new List<string>();
            Vector2 mouse = Vector2.zero, leftStick = Vector2.zero, rightStick = Vector2.zero;
            float wheel = 0f;
            int radial = -1;
            foreach (string token in tokens)
            {
                // Splits at the first "=" only, so "mouse=1,2" gives "mouse" and "1,2". A token
                // without "=" gets an empty value, on which Float or int.Parse throws
                // FormatException (e.g. a bare "wheel").
                string[] pair = token.Split('=', 2);
                string value = pair.Length > 1 ? pair[1] : "";
                switch (pair[0])
                {
                    case "wheel": wheel = Float(value); break;
                    case "mouse": mouse = Pair(value); break;
                    case "lstick": leftStick = Pair(value); break;
                    case "rstick": rightStick = Pair(value); break;
                    case "look": Vector2 look = Pair(value); Player.SetLook(look.x, look.y); break;
                    case "select": Player.SelectPieceByName(value); break;
                    case "equip":
                        // "equip=none" unequips the hammer; any other value, or a bare "equip",
                        // equips it.
                        if (value == "none") Player.UnequipItem(World.Hammer);
                        else Player.EquipItem(World.Hammer);
                        break;
                    case "radial": radial = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "effect":
                        // Only the name "Demister" creates an SE_Demister. Any other name becomes
                        // a plain StatusEffect with that name.
                        Player.GetSEMan().AddStatusEffect(value == "Demister" ? new SE_Demister { m_name = value } : new StatusEffect { m_name = value });
                        break;
                    case "die": Player.Die(); break;
                    case "respawn": World.Respawn(); break;
                    // Always goes to x = 20, z = 0, at ground height 20 × 0.1 = 2 m.
                    case "teleport": Player.TeleportTo(new Vector3(20f, World.GroundHeight(20f), 0f), Quaternion.identity); break;
                    // Sleeps in real time; the simulated step stays FrameTime.
                    case "wait": Thread.Sleep(int.Parse(value, CultureInfo.InvariantCulture)); break;
                    default:
                        // Uses the whole token, not pair[0], so "w=1" reaches Key and throws.
                        // Gamepad names are held as buttons; anything else must be a key name.
                        if (ZInput.GamepadButtonPaths.ContainsKey(token)) pads.Add(token);
                        else keys.Add(Key(token));
                        break;
                }
            }

            // BeginFrame comes first. ClearCalls then empties Graphics.Calls, so Screen.Print
            // lists only the last frame's draw calls; after "3x", that is the third frame's.
            EngineLoop.BeginFrame(FrameTime);
            Graphics.ClearCalls();
            // Input is set before any behaviour runs, so every update this frame reads these keys.
            UnityEngine.Input.SetFrameInput(keys, mouse, wheel);
            // A server frame skips gamepad, ZInput, player, camera and HUD, and only runs
            // behaviours.
            if (Server)
            {
                EngineLoop.RunBehaviours();
                return;
            }

            ZInput.SetGamepadFrame(pads, leftStick, rightStick);
            // ZInput updates before the radial menu and the player, so both read this frame's
            // input.
            ZInput.instance.InternalUpdate();
            ZInput.instance.InternalUpdateFixed();
            // The radial index applies only if the menu is already open at this point; -1 means no
            // "radial=" token was given.
            if (radial >= 0 && Hud.instance.m_radialMenu.Active)
            {
                Hud.instance.m_radialMenu.InteractWith(radial);
            }

            if (Player.m_localPlayer)
            {
                Player.m_localPlayer.Update();
            }

            // The camera updates after the player, and the HUD after both; RunBehaviours comes
            // last.
            GameCamera.instance.UpdateCamera(FrameTime);
            Hud.instance.Update();
            EngineLoop.RunBehaviours();
        }

        /// <summary>Quitting: the plug-in is unloaded (OnDestroy), what it left behind is printed, and the world goes.</summary>
        public void Stop()
        {
            // DestroyImmediate runs the plug-in's OnDestroy at once. ProcessDestroys then carries
            // out any destroys that are still queued, before anything is counted.
            UnityEngine.Object.DestroyImmediate(PluginObject);
            EngineLoop.ProcessDestroys();
            // Counts every prefix, postfix, transpiler and finalizer that any owner still has
            // registered with Harmony.
            int patches = HarmonyLib.Harmony.GetAllPatchedMethods().Select(HarmonyLib.Harmony.GetPatchInfo)
                .Sum(p => p.Prefixes.Count + p.Postfixes.Count + p.Transpilers.Count + p.Finalizers.Count);
            // Counts MonoBehaviours whose type comes from the plug-in's assembly, inactive ones
            // included.
            int components = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true)
                .Count(b => b.GetType().Assembly == typeof(Plugin).Assembly);
            Screen.Line($"plug-in unloaded: {patches} patches and {components} plug-in components left");
            // The world is torn down only after the leftovers have been counted and printed.
            EngineLoop.DestroyAll(true);
        }

        private static KeyCode Key(string token)
        {
            // Single digits map to the top-row keys: "3" gives Alpha0 + 3 = Alpha3. Enum.TryParse
            // would otherwise accept "3" as the numeric enum value 3.
            if (token.Length == 1 && char.IsDigit(token[0]))
            {
                return KeyCode.Alpha0 + (token[0] - '0');
            }

            // Single letters are upper-cased ("w" to W); longer names must match case exactly,
            // such as "LeftShift". The digit check stops numbers like "12" from parsing as numeric
            // enum values.
            if (CharacterKeys.TryGetValue(token, out KeyCode key)
                || (!char.IsDigit(token[0]) && Enum.TryParse(token.Length == 1 ? token.ToUpperInvariant() : token, out key)))
            {
                return key;
            }

            throw new FormatException($"Unknown input token '{token}'.");
        }

        private static float Float(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Vector2 Pair(string text)
        {
            // Needs at least two comma-separated numbers, with no spaces, in invariant culture
            // ("0.5,-1"). Fewer throws IndexOutOfRangeException; extra parts are ignored.
            string[] parts = text.Split(',');
            return new Vector2(Float(parts[0]), Float(parts[1]));
        }
    }
}
