// Prints what a player would see after a line of input: the ghost, the camera, placed pieces that
// changed, new HUD messages, the HUD panels whose text changed, this frame's draw calls and the open
// radial page.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace QuaraVel.Example
{
    public sealed class Screen
    {
        /// <summary>
        /// Searched anywhere under the Hud and printed in this order.
        /// </summary>
        public static readonly string[] PanelNames =
            { "MBH_GlobalInfoPanel", "MBH_PrecisionInfoPanel", "MBH_HoverInfoPanel", "MBH_PlacementInfoPanel" };

        private readonly TextWriter _output;
        /// <summary>
        /// Holds the last printed pose text for each instance ID, so only added, changed or removed
        /// pieces are printed.
        /// </summary>
        private readonly Dictionary<int, string> _pieces = new Dictionary<int, string>();
        /// <summary>
        /// Holds the last printed text for each panel. A missing entry counts as hidden.
        /// </summary>
        private readonly Dictionary<string, string> _panels = new Dictionary<string, string>();
        /// <summary>
        /// The index of the first message in MessageHud.m_messages that has not been printed yet.
        /// </summary>
        private int _messages;
        /// <summary>
        /// The last printed rig description; "" means no lights or fields.
        /// </summary>
        private string _rig = "";

        public Screen(TextWriter output)
        {
            _output = output;
        }

        public void Line(string text) => _output.WriteLine(text);

        /// <summary>Forgets what was shown, so the next print shows everything as new.</summary>
        public void Reset()
        {
            _pieces.Clear();
            _panels.Clear();
            _rig = "";
            // Starts after the messages that already exist, so they are never printed. Without a
            // MessageHud, as on a server, it starts at 0.
            _messages = MessageHud.instance ? MessageHud.instance.m_messages.Count : 0;
        }

        public void Print(Host host)
        {
            Line($"--- frame {Time.frameCount}");
            // A server prints only the frame header.
            if (host.Server)
            {
                return;
            }

            Player player = host.Player;
            // The ghost and camera lines are printed every frame; the sections after them print
            // only changes.
            GameObject ghost = player ? player.m_placementGhost : null;
            Line(ghost && ghost.activeInHierarchy
                ? $"ghost {Utils.GetPrefabName(ghost)} at {ghost.transform.position} rot {ghost.transform.eulerAngles} {player.m_placementStatus}"
                : "ghost none");
            Transform camera = GameCamera.instance.transform;
            Line($"camera at {camera.position} rot {camera.eulerAngles}");
            PrintRig(camera);
            PrintPieces();
            PrintMessages();
            foreach (string name in PanelNames)
            {
                PrintPanel(name);
            }

            // Each line gives the vertex count, the index count and topology of submesh 0, the
            // vertical extent of the bounds, the translation column of the matrix, and the x of
            // its scale.
            foreach (Graphics.DrawCall call in Graphics.Calls)
            {
                Mesh mesh = call.mesh;
                Line($"draw {(call.renderMesh ? "RenderMesh" : "DrawMesh")} {mesh.name}: {mesh.vertexCount} vertices, "
                     + $"{mesh.GetIndices(0).Length} {mesh.GetTopology(0)} indices, y {mesh.bounds.min.y:0.00}..{mesh.bounds.max.y:0.00}, at {call.matrix.GetColumn(3)} scale {call.matrix.lossyScale.x:0.00}");
            }

            Valheim.UI.RadialBase radial = Hud.instance.m_radialMenu;
            // Printed on every frame the menu is open. The leading indices are the numbers a
            // "radial=N" token selects.
            if (radial.Active)
            {
                Line($"radial {radial.m_elementInfo.m_title.text}: "
                     + string.Join(" | ", radial.Elements.Select((e, i) => $"{i} {e.Name} ({e.SubTitle})")));
            }
        }

        /// <summary>The lights and mist-clearing fields hung under the camera, when they changed.</summary>
        private void PrintRig(Transform camera)
        {
            // Includes inactive children, so a light that is switched off or a hidden field still
            // appears as "off".
            var rig = new StringBuilder();
            foreach (Light light in camera.GetComponentsInChildren<Light>(true))
            {
                rig.Append($" light {light.type} {(light.enabled ? "on" : "off")} {light.color} x{light.intensity:0.##} {light.range:0.##}m {light.spotAngle:0.##}deg");
            }

            foreach (ParticleSystemForceField field in camera.GetComponentsInChildren<ParticleSystemForceField>(true))
            {
                rig.Append($" demister {(field.gameObject.activeInHierarchy ? "on" : "off")} {field.endRange:0.##}m");
            }

            // Printed only when the text changes. Because _rig starts as "", an empty rig prints
            // nothing at first, and a rig that later empties prints "camera rig none".
            if (rig.ToString() != _rig)
            {
                _rig = rig.ToString();
                Line(_rig.Length == 0 ? "camera rig none" : "camera rig:" + _rig);
            }
        }

        private void PrintPieces()
        {
            // Collects the IDs seen this frame, so pieces that have gone can be reported
            // afterwards.
            var seen = new HashSet<int>();
            foreach (ZNetView view in ZNetScene.instance.GetInstances())
            {
                // Skips destroyed views and instances without a Piece, such as the wood item drop.
                if (!view || !view.TryGetComponent(out Piece piece))
                {
                    continue;
                }

                int id = view.GetInstanceID();
                seen.Add(id);
                // " red" is part of the pose, so turning the invalid-placement highlight on or off
                // prints the piece as changed.
                string pose = $"{Utils.GetPrefabName(view.gameObject)}#{id} at {view.transform.position} rot {view.transform.eulerAngles}"
                              + (piece.m_invalidPlacementHighlight ? " red" : "");
                if (!_pieces.TryGetValue(id, out string old) || old != pose)
                {
                    // "+" marks an instance never printed, and "~" one whose text changed.
                    Line((old == null ? "piece + " : "piece ~ ") + pose);
                    _pieces[id] = pose;
                }
            }

            // ToList copies the keys first, because removing from a dictionary while enumerating
            // its keys throws.
            foreach (int id in _pieces.Keys.Where(id => !seen.Contains(id)).ToList())
            {
                Line("piece - " + _pieces[id]);
                _pieces.Remove(id);
            }
        }

        private void PrintMessages()
        {
            List<MessageHud.Message> messages = MessageHud.instance.m_messages;
            // Prints every message appended since the last print and moves _messages past them.
            for (; _messages < messages.Count; _messages++)
            {
                Line($"message {messages[_messages].Type}: {messages[_messages].Text}");
            }
        }

        private void PrintPanel(string name)
        {
            GameObject panel = FindPanel(Hud.instance.transform, name);
            // A panel that is missing or inactive in the hierarchy counts as empty text.
            string text = panel && panel.activeInHierarchy ? PanelText(panel.transform) : "";
            _panels.TryGetValue(name, out string old);
            // A missing entry counts as "". A panel that was never shown and is still hidden
            // prints nothing; one that turns empty prints "hidden".
            if (text != (old ?? ""))
            {
                _panels[name] = text;
                Line(text.Length == 0 ? $"panel {name} hidden" : $"panel {name}:\n{text}");
            }
        }

        /// <summary>The header, then each row's label and value, rich-text tags left out.</summary>
        public static string PanelText(Transform panel)
        {
            var text = new StringBuilder();
            // The header counts only when its own object is active, whatever its parents are.
            Transform header = panel.Find("FloatingHeader");
            if (header && header.gameObject.activeSelf)
            {
                text.AppendLine("  " + Plain(header.GetComponent<TextMeshProUGUI>().text));
            }

            List<string> labels = Column(panel.Find("LeftColumn"));
            List<string> values = Column(panel.Find("RightColumn"));
            // The labels drive the rows. Values beyond the label count are dropped, and a label
            // with no value prints alone after TrimEnd.
            for (int i = 0; i < labels.Count; i++)
            {
                text.AppendLine($"  {labels[i]} {(i < values.Count ? values[i] : "")}".TrimEnd());
            }

            // Removes only the final line break, so the caller's WriteLine ends the block.
            return text.ToString().TrimEnd('\n', '\r');
        }

        public static GameObject FindPanel(Transform root, string name)
        {
            foreach (Transform child in root)
            {
                // Searches depth-first in child order and returns the first match; null when
                // nothing matches.
                GameObject found = child.name == name ? child.gameObject : FindPanel(child, name);
                if (found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes anything from "&lt;" to the next "&gt;": "&lt;b&gt;Hi&lt;/b&gt;" gives "Hi".
        /// Null gives "".
        /// </summary>
        public static string Plain(string richText) => Regex.Replace(richText ?? "", "<[^>]*>", "");

        private static List<string> Column(Transform column)
        {
            var texts = new List<string>();
            // Reads only the direct children that are active themselves and carry a
            // TextMeshProUGUI on the row object itself.
            foreach (Transform row in column)
            {
                if (row.gameObject.activeSelf && row.TryGetComponent(out TextMeshProUGUI label))
                {
                    texts.Add(Plain(label.text));
                }
            }

            return texts;
        }
    }
}
