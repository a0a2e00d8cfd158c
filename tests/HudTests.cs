/*
 * Checks the four info panels that the HUD driver builds: Global, Precision, Hover and Placement.
 * Each test gets a fresh host in h, runs input lines, changes config entries with Set, and reads
 * rows back as rich text. A row is found by its label: Value pairs a label in LeftColumn with the
 * value at the same child index in RightColumn. Expected strings are built from the same K keycap
 * and M bracket markup, plus the On and Off marks, that the panels emit. Lines such as "9x" run
 * enough frames for the interval-driven Hover and Placement panels to refresh.
 */
using System.Linq;
using BepInEx.Configuration;
using QuaraVel.Configuration;
using QuaraVel.Core.UI;
using QuaraVel.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using S = QuaraVel.Example.Screen;

namespace QuaraVel.Tests
{
    public class HudTests
    {
        /// <summary>
        /// These names go into the MBH_{n}InfoPanel object names, and Hud_ is the section holding
        /// the shared HUD settings.
        /// </summary>
        const string G = "Global", P = "Precision", H = "Hover", L = "Placement", Hud_ = "HUD & Info Panels";
        /// <summary>
        /// The exact rich text used for an on and an off toggle state.
        /// </summary>
        const string On = "<color=#76FF03><b>◈ ON</b></color>", Off = "<color=#FF5252>◇ OFF</color>";
        /// <summary>
        /// Bar separates keycaps. Wheel closes and reopens bold around the wheel glyph, so it reads
        /// correctly only inside K.
        /// </summary>
        const string Bar = " <color=#808080>|</color> ", Wheel = "</b>🛞<b> X";
        static readonly string[] All = { G, P, H, L };
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test gets its own fresh host.
        /// </summary>
        readonly Example.Host h = TestHost.Fresh();

        /// <summary>
        /// Grey 〔 〕 brackets padded with thin spaces (U+2009), all in bold.
        /// </summary>
        static string K(string x) => $"<b><color=#808080>〔\u2009</color>{x}<color=#808080>\u2009〕</color></b>";
        /// <summary>
        /// Same as K, but with 【 】 brackets and no bold.
        /// </summary>
        static string M(string x) => $"<color=#808080>【\u2009</color>{x}<color=#808080>\u2009】</color>";
        static GameObject Panel(string n) => S.FindPanel(Hud.instance.transform, $"MBH_{n}InfoPanel");
        /// <summary>
        /// The property pattern fails both for null and for an inactive panel, so either yields "".
        /// </summary>
        static string Text(string n) => Panel(n) is { activeInHierarchy: true } p ? S.PanelText(p.transform) : "";

        /// <summary>The value text of the row whose label reads <paramref name="label"/>.</summary>
        static TextMeshProUGUI Value(string n, string label)
        {
            // The two columns are parallel: child i of each forms one row. The loop has no bound,
            // so the label must be present.
            Transform p = Panel(n).transform, left = p.Find("LeftColumn");
            for (int i = 0; ; i++)
            {
                if (left.GetChild(i).GetComponent<TextMeshProUGUI>().text == label) return p.Find("RightColumn").GetChild(i).GetComponent<TextMeshProUGUI>();
            }
        }

        static string V(string n, string label) => Value(n, label).text;
        /// <summary>
        /// Checks activeSelf, so a hidden row is told apart from one whose text is empty.
        /// </summary>
        static bool Shows(string n, string label) => Value(n, label).gameObject.activeSelf;
        static bool Active(string n) => Panel(n).activeSelf;
        /// <summary>
        /// Writes the live entry. Some settings act at once, without a frame.
        /// </summary>
        void Set<T>(string section, string key, T value) => h.Setting<T>(section, key).Value = value;
        void Run(params string[] lines) { foreach (string line in lines) h.RunLine(line); }
        static string Last => MessageHud.instance.m_messages.Last().Text;

        /// <summary>
        /// Before any frame, the driver exists once on Hud. Global and Precision hang under the HUD
        /// root, Hover and Placement under the crosshair, and all four are hidden.
        /// </summary>
        [Fact]
        public void HudAwakeAttachesOneDriverWithFourHiddenPanels()
        {
            Hud hud = Hud.instance;
            Assert.Single(hud.GetComponents<HudManager>());
            Assert.Same(hud.transform, Panel(G).transform.parent);
            Assert.Same(hud.transform, Panel(P).transform.parent);
            Assert.Same(hud.m_crosshair, Panel(H).transform.parent);
            Assert.Same(hud.m_crosshair, Panel(L).transform.parent);
            Assert.All(All, n => Assert.False(Active(n)));
        }

        [Fact]
        public void EnableInfoPanelsRemovesAndRebuildsTheDriver()
        {
            // Turning EnableInfoPanels off removes HudManager and its panels after one frame.
            // Turning it back on and running frames with a piece aimed at rebuilds and shows all
            // four.
            Set("General", "EnableInfoPanels", false);
            Run("");
            Assert.False(Hud.instance.TryGetComponent(out HudManager _));
            Assert.All(All, n => Assert.Null(Panel(n)));
            Set("General", "EnableInfoPanels", true);
            Run("look=0,10", "9x");
            Assert.All(All, n => Assert.True(Active(n)));
        }

        [Fact]
        public void InspectionPanelsRefreshOnlyEveryInterval()
        {
            // With a 1 s interval, the panel is still blank after five frames and filled after
            // nine. It then keeps the stale 3.6 m reading after the aim changes, until 25 more
            // frames pass.
            Set(Hud_, "InfoUpdateInterval", 1f);
            Run("5x");
            Assert.Equal("", Text(L));
            Run("4x");
            Assert.Contains("Distance ➡: 3.6m", Text(L));
            Run("look=0,10", "9x");
            Assert.Contains("Distance ➡: 3.6m", Text(L));
            Run("25x");
            Assert.Contains("Distance ➡: 6m", Text(L));
        }

        [Fact]
        public void EnableModOffOrNoLocalPlayerHidesEveryPanel()
        {
            Run("look=0,10", "9x");
            Assert.All(All, n => Assert.True(Active(n)));
            // EnableMod off hides every panel at once. Clearing the local player hides them on the
            // next frames.
            Set("General", "EnableMod", false);
            Assert.All(All, n => Assert.False(Active(n)));
            Set("General", "EnableMod", true);
            Run("9x");
            Assert.All(All, n => Assert.True(Active(n)));
            Player.m_localPlayer = null;
            Run("9x");
            Assert.All(All, n => Assert.False(Active(n)));
        }

        [Fact]
        public void DefaultPanelsShowTheDefaultLegend()
        {
            Run("");
            // The expected text uses ordinary spaces next to the brackets. The Replace calls turn
            // them into the thin spaces that K emits, and strip carriage returns so line endings
            // cannot matter.
            Assert.Equal(@"  Global
  Precision: 〔 F6 〕 ◈ ON
  Build Camera: 〔 B 〕 ◇ OFF
  Freeze Ghost: 〔 F7 〕 ◇ OFF
  Sample Piece: 〔 Z 〕
  Sample Rotation: 〔 N 〕
  Sample Both: 〔 Semicolon 〕
  Edit Piece: 〔 F8 〕 ◇ OFF
  Grid Snap: 〔 Y 〕 ◇ OFF
  Grid Overlay: 〔 U 〕 ◇ OFF".Replace("\r", "").Replace(" 〕", "\u2009〕").Replace("〔 ", "〔\u2009"), Text(G).Replace("\r", ""));
            // Same normalisation, now also for the 【 】 brackets in the step size row.
            Assert.Equal(@"  Precision
  Step Size: Fine 【 7.5° ¦ 0.125m 】
  Step Preset: 〔 Minus | Equals 〕 ◇◇◈◇◇
  Adjust Step: 〔 LeftBracket | RightBracket 〕
  Reset Step: 〔 Backslash 〕
  Rotation Frame: 〔 Alpha0 〕 🪩 World
  Rotate: 〔 Scroll 〕 ◀▶ Yaw
  Yaw Axis: 〔 H 〕 ◀▶
  Pitch Axis: 〔 J 〕 △▽
  Roll Axis: 〔 K 〕 ○
  Reset Yaw: 〔 Alpha9 〕 ◀▶
  Reset All Axes: 〔 Backspace 〕
  Mirror Rotation: 〔 Quote 〕
  Flip Yaw: 〔 Slash 〕 ◀▶
  Nudge Frame: 〔 End 〕 🏠 Local
  Nudge: 〔 UpArrow ▲ | DownArrow ▼ 〕
   〔 LeftArrow ◀ | RightArrow ▶ 〕
   〔 PageUp △ | PageDown ▽ 〕
  Reset Nudge: 〔 Home 〕
  Reset Settings: 〔 F10 〕".Replace("\r", "").Replace(" 〕", "\u2009〕").Replace("〔 ", "〔\u2009").Replace(" 】", "\u2009】").Replace("【 ", "【\u2009"), Text(P).Replace("\r", ""));
        }

        [Fact]
        public void GlobalPanelShowsWhileBuildingWithAnyFeatureOn()
        {
            // The Global panel stays up while any of precision, build camera or grid is enabled.
            // It hides when all three are off, or when the hammer is unequipped.
            Run("");
            TextMeshProUGUI header = Panel(G).transform.Find("FloatingHeader").GetComponent<TextMeshProUGUI>();
            Assert.Equal("<b><u>Global</u></b>", header.text);
            Assert.Equal(Color.white, header.color);
            Run("equip=none");
            Assert.False(Active(G));
            Run("equip=hammer");
            Assert.True(Active(G));
            Set("General", "EnablePrecision", false);
            Set("General", "EnableBuildCamera", false);
            Run("");
            Assert.True(Active(G));
            Set("General", "EnableGrid", false);
            Run("");
            Assert.False(Active(G));
        }

        [Fact]
        public void PrecisionRowShowsF6AndTheModeState()
        {
            Run("");
            // F6 flips the mark to Off. With EnablePrecision off, the row is hidden instead of
            // showing Off.
            Assert.Equal(K("F6") + " " + On, V(G, "Precision:"));
            Run("F6");
            Assert.Equal(K("F6") + " " + Off, V(G, "Precision:"));
            Set("General", "EnablePrecision", false);
            Run("");
            Assert.False(Shows(G, "Precision:"));
        }

        [Fact]
        public void BuildCameraRowShowsItsOwnOnColour()
        {
            Run("B");
            // Build camera uses its own cyan on mark instead of On.
            Assert.Equal(K("B") + " <color=#00E5FF><b>◈ ON</b></color>", V(G, "Build Camera:"));
            Set("General", "EnableBuildCamera", false);
            Run("");
            Assert.False(Shows(G, "Build Camera:"));
        }

        [Fact]
        public void FreezeGhostRowShowsOnlyInPrecisionMode()
        {
            Run("F7");
            // Freeze ghost has its own violet on mark. The row hides once F6 leaves precision
            // mode.
            Assert.Equal(K("F7") + " <color=#E040FB><b>◈ ON</b></color>", V(G, "Freeze Ghost:"));
            Run("F6");
            Assert.False(Shows(G, "Freeze Ghost:"));
        }

        [Fact]
        public void SampleRowsShowWhileCustomSamplingIsAvailable()
        {
            Run("");
            Assert.Equal(K("Z"), V(G, "Sample Piece:"));
            Assert.Equal(K("N"), V(G, "Sample Rotation:"));
            Assert.Equal(K("Semicolon"), V(G, "Sample Both:"));
            // Setting DisableCustom hides all three sample rows together.
            Set("Precision Settings", "PrecisionCopyBehavior", PrecisionCopyMode.DisableCustom);
            Run("");
            Assert.False(Shows(G, "Sample Piece:") || Shows(G, "Sample Rotation:") || Shows(G, "Sample Both:"));
        }

        [Fact]
        public void EditRowsFollowTheInPlaceEdit()
        {
            Run("");
            // The commit and cancel rows appear only during an F8 edit. Commit lists two keys
            // joined by Bar, sampling is hidden while editing, and Delete cancels the edit and
            // hides both rows.
            Assert.False(Shows(G, "Commit Edit:") || Shows(G, "Cancel Edit:"));
            Run("look=0,10", "F8");
            Assert.Equal(K("F8") + " " + On, V(G, "Edit Piece:"));
            Assert.Equal(K("Insert" + Bar + "F8"), V(G, "Commit Edit:"));
            Assert.Equal(K("Delete"), V(G, "Cancel Edit:"));
            Assert.False(Shows(G, "Sample Piece:"));
            Run("Delete");
            Assert.Equal(K("F8") + " " + Off, V(G, "Edit Piece:"));
            Assert.False(Shows(G, "Commit Edit:") || Shows(G, "Cancel Edit:"));
        }

        [Fact]
        public void GridSnapAndOverlayRowsShowTheirState()
        {
            Run("Y", "U");
            Assert.Equal(K("Y") + " " + On, V(G, "Grid Snap:"));
            Assert.Equal(K("U") + " " + On, V(G, "Grid Overlay:"));
            // With EnableGrid off, both grid rows hide.
            Set("General", "EnableGrid", false);
            Run("");
            Assert.False(Shows(G, "Grid Snap:") || Shows(G, "Grid Overlay:"));
        }

        [Fact]
        public void OverlayRowsShowFrameSurfaceAndSizeWhileTheOverlayIsOn()
        {
            Run("");
            Assert.False(Shows(G, "Grid Frame:"));
            Run("U");
            Assert.Equal(K("I") + " <color=#00FFFF>🌐 World</color>", V(G, "Grid Frame:"));
            Assert.Equal(K("O") + " <color=#CFD6DC>≈ Terrain</color>", V(G, "Grid Surface:"));
            Assert.Equal(K("P") + " <color=#CFD6DC>" + M("1.0m") + "</color>", V(G, "Grid Size:"));
            Run("look=0,10", "I", "O", "P");
            Assert.Equal(K("I") + " <color=#FF00FF><b>▩ Local</b></color>", V(G, "Grid Frame:"));
            Assert.Equal(K("O") + " <color=#80D8FF><b>＝ Flat</b></color>", V(G, "Grid Surface:"));
            Assert.Equal(K("P") + " <color=#CFD6DC>" + M("2.0m") + "</color>", V(G, "Grid Size:"));
            Run("U");
            Assert.False(Shows(G, "Grid Frame:") || Shows(G, "Grid Surface:") || Shows(G, "Grid Size:"));
        }

        [Fact]
        public void GlobalRowsRedrawOnlyWhenTheirStateChangesAndKeepTheirWidth()
        {
            Run("");
            LayoutElement right = Panel(G).transform.Find("RightColumn").GetComponent<LayoutElement>();
            float width = right.minWidth;
            TextMeshProUGUI snap = Value(G, "Grid Snap:");
            // Overwriting the value by hand and running a frame leaves it untouched, so rows are
            // rewritten only when their state changes. Pressing Y does rewrite it.
            snap.text = "stale";
            Run("");
            Assert.Equal("stale", snap.text);
            Run("Y");
            Assert.Equal(K("Y") + " " + On, snap.text);
            Run("U", "B");
            // The right column's min width stays positive and unchanged across later toggles.
            Assert.Equal(width, right.minWidth);
            Assert.True(width > 0f);
        }

        [Fact]
        public void PrecisionPanelShowsInPrecisionModeWhileBuilding()
        {
            Run("");
            Assert.Equal("<b><u>Precision</u></b>", Panel(P).transform.Find("FloatingHeader").GetComponent<TextMeshProUGUI>().text);
            // The empty frame separates the two F6 presses. The panel is shown only in precision
            // mode and only with the hammer equipped.
            Run("F6");
            Assert.False(Active(P));
            Run("", "F6");
            Assert.True(Active(P));
            Run("equip=none");
            Assert.False(Active(P));
        }

        [Fact]
        public void StepSizeShowsPresetStepsAndMultiplier()
        {
            Run("");
            // The Fine preset shows 7.5° and 0.125 m. The ] key sets a 2x multiplier, giving 7.5 ×
            // 2 = 15° and 0.125 × 2 = 0.25 m under the Custom label. With a terrain tool, only the
            // distance and the multiplier remain.
            Assert.Equal("<color=#80D8FF><b>Fine</b></color> <color=#CFD6DC>" + M("7.5° <color=#808080>¦</color> 0.125m") + "</color>", V(P, "Step Size:"));
            Run("]");
            Assert.Equal("<color=#EA80FC><b>Custom</b></color> <color=#CFD6DC>" + M("15° <color=#808080>¦</color> 0.25m <color=#808080>¦</color> 2x") + "</color>", V(P, "Step Size:"));
            Run("select=raise");
            Assert.Equal("Custom 【\u20090.25m ¦ 2x\u2009】", S.Plain(V(P, "Step Size:")));
        }

        [Fact]
        public void StepPresetRowFillsThePipOfTheActivePreset()
        {
            // The default lights the middle of five pips. = lights the fourth in white, and a
            // further = lights the fifth in orange.
            Run("=");
            Assert.Equal(K("Minus" + Bar + "Equals") + " ◇◇◇<color=#FFFFFF><b>◈</b></color>◇", V(P, "Step Preset:"));
            Run("", "=");
            Assert.Equal(K("Minus" + Bar + "Equals") + " ◇◇◇◇<color=#FFAB40><b>◈</b></color>", V(P, "Step Preset:"));
        }

        [Fact]
        public void RotationFrameRowFollowsAlpha0()
        {
            Run("");
            Assert.Equal(K("Alpha0") + " <color=#CFD6DC>🪩 World</color>", V(P, "Rotation Frame:"));
            // Alpha0 switches the rotation frame from World to a highlighted Local.
            Run("0");
            Assert.Equal(K("Alpha0") + " <color=#80D8FF><b>🏠 Local</b></color>", V(P, "Rotation Frame:"));
        }

        [Fact]
        public void TerrainOpGhostHidesTheRotationRows()
        {
            // With a terrain tool selected, the full text shows that every rotation row is gone
            // while step and nudge rows remain.
            Run("select=raise");
            Assert.Equal(@"  Precision
  Step Size: Fine 【 0.125m 】
  Step Preset: 〔 Minus | Equals 〕 ◇◇◈◇◇
  Adjust Step: 〔 LeftBracket | RightBracket 〕
  Reset Step: 〔 Backslash 〕
  Nudge Frame: 〔 End 〕 🏠 Local
  Nudge: 〔 UpArrow ▲ | DownArrow ▼ 〕
   〔 LeftArrow ◀ | RightArrow ▶ 〕
   〔 PageUp △ | PageDown ▽ 〕
  Reset Nudge: 〔 Home 〕
  Reset Settings: 〔 F10 〕".Replace("\r", "").Replace(" 〕", "\u2009〕").Replace("〔 ", "〔\u2009").Replace(" 】", "\u2009】").Replace("【 ", "【\u2009"), Text(P).Replace("\r", ""));
        }

        [Fact]
        public void RoofModeRowShowsForACornerRoofOnly()
        {
            Run("");
            Assert.False(Shows(P, "Roof Mode:"));
            // The roof mode row appears only for the corner roof, and L turns it on. Switching to
            // the floor hides it.
            Run("select=wood_roof_corner", "L");
            Assert.Equal(K("L") + " " + On, V(P, "Roof Mode:"));
            Run("select=wood_floor");
            Assert.False(Shows(P, "Roof Mode:"));
        }

        [Fact]
        public void AxisKeysLightTheirRowAndTheRotateRow()
        {
            // Yaw is active by default, in green. J makes pitch active in red and shows yaw as
            // hollow ◁▷. K makes roll active in blue. The Rotate row always repeats the active
            // axis's mark and name.
            Run("");
            Assert.Equal(K("Scroll") + " <color=#00B400><b>◀▶</b></color> <b>Yaw</b>", V(P, "Rotate:"));
            Assert.Equal(K("H") + " <color=#00B400><b>◀▶</b></color>", V(P, "Yaw Axis:"));
            Assert.Equal(K("J") + " △▽", V(P, "Pitch Axis:"));
            Run("J");
            Assert.Equal(K("Scroll") + " <color=#F51A1A><b>▲▼</b></color> <b>Pitch</b>", V(P, "Rotate:"));
            Assert.Equal(K("H") + " ◁▷", V(P, "Yaw Axis:"));
            Assert.Equal(K("J") + " <color=#F51A1A><b>▲▼</b></color>", V(P, "Pitch Axis:"));
            Run("K");
            Assert.Equal(K("K") + " <color=#1A1ACC><b>◉</b></color>", V(P, "Roll Axis:"));
            Assert.Equal(K("Scroll") + " <color=#1A1ACC><b>◉</b></color> <b>Roll</b>", V(P, "Rotate:"));
        }

        [Fact]
        public void ResetAndFlipRowsAreLabelledWithTheActiveAxis()
        {
            // The reset and flip labels take the active axis name, here Roll. Turning the
            // ResetAxis legend off hides only the reset row.
            Run("K");
            Assert.Equal(K("Alpha9") + " <color=#1A1ACC><b>◉</b></color>", V(P, "Reset Roll:"));
            Assert.Equal(K("Slash") + " <color=#1A1ACC><b>◉</b></color>", V(P, "Flip Roll:"));
            Set("Precision Panel Legend", "ResetAxis", false);
            Run("");
            Assert.False(Shows(P, "Reset Roll:"));
            Assert.True(Shows(P, "Flip Roll:"));
        }

        [Fact]
        public void NudgeRowsShowTheFrameAndColouredArrows()
        {
            // Up and down arrows are teal, left and right magenta. The second nudge row has an
            // empty label, which V(P, "") finds. Turning the Nudge legend off drops every arrow
            // row but leaves Reset Nudge.
            Run("");
            Assert.Equal(K("End") + " <color=#CFD6DC>🏠 Local</color>", V(P, "Nudge Frame:"));
            Assert.Equal(K("UpArrow <color=#00BFBF>▲</color>" + Bar + "DownArrow <color=#00BFBF>▼</color>"), V(P, "Nudge:"));
            Assert.Equal(K("LeftArrow <color=#CF00BF>◀</color>" + Bar + "RightArrow <color=#CF00BF>▶</color>"), V(P, ""));
            Run("End");
            Assert.Equal(K("End") + " <color=#80D8FF><b>🪩 World</b></color>", V(P, "Nudge Frame:"));
            Set("Precision Panel Legend", "Nudge", false);
            Run("");
            Assert.DoesNotContain("Arrow", Text(P));
            Assert.Contains("Reset Nudge:", Text(P));
        }

        [Fact]
        public void HoverPanelShowsForAnAimedPieceWhileBuilding()
        {
            // The panel needs an aimed-at piece and the hammer, unless
            // RequireHammerForHoverInspection is off. look=0,60 aims at nothing. ShowPanel off
            // hides the panel at once, and it stays hidden on later frames.
            Run("look=0,10", "9x");
            Assert.True(Active(H));
            Run("equip=none", "9x");
            Assert.False(Active(H));
            Set("General", "RequireHammerForHoverInspection", false);
            Run("9x");
            Assert.True(Active(H));
            Run("look=0,60", "9x");
            Assert.False(Active(H));
            Run("look=0,10", "9x");
            Set("Hover Panel", "ShowPanel", false);
            Assert.False(Active(H));
            Run("9x");
            Assert.False(Active(H));
        }

        [Fact]
        public void HoverWidthStartsAfreshForANewPiece()
        {
            // The right column's min width grows for the longer roof name and then shrinks for the
            // wall, so widths do not carry over between pieces.
            Run("look=50,15", "9x");
            Assert.Equal("Wood corner roof", V(H, "Piece ◈:"));
            LayoutElement right = Panel(H).transform.Find("RightColumn").GetComponent<LayoutElement>();
            float roof = right.minWidth;
            Run("look=0,10", "9x");
            Assert.Equal("Wood wall", V(H, "Piece ◈:"));
            Assert.True(right.minWidth < roof);
        }

        [Fact]
        public void HoverNameRowShowsNameAndOrPrefab()
        {
            // The name row shows the display name by default, name plus prefab with
            // ShowHoverPrefab, and the prefab alone once the name is turned off.
            Run("look=0,10", "9x");
            Assert.Equal("Wood wall", V(H, "Piece ◈:"));
            Assert.Equal(new Color32(207, 214, 220, 255), (Color32)Value(H, "Piece ◈:").color);
            Set("Hover Panel", "ShowHoverPrefab", true);
            Run("9x");
            Assert.Equal("Wood wall (wood_wall)", V(H, "Piece ◈:"));
            Set("Hover Panel", "ShowHoverName", false);
            Run("9x");
            Assert.Equal("wood_wall", V(H, "Piece ◈:"));
        }

        [Fact]
        public void HoverHealthAndStabilityAreColouredByTheirRatio()
        {
            // Health is coloured by its ratio: 100 of 100 is green, 50 yellow, 20 red. Full
            // stability is blue. Writing the health straight into the ZDO feeds the next refresh.
            ZDO zdo = h.World.Placed["wood_wall"].GetComponent<ZNetView>().GetZDO();
            Run("look=0,10", "9x");
            Assert.Equal("<color=#9CCC65>100</color> <color=#808080>/</color> <color=#FAFAFA>100</color> " + M("<color=#9CCC65>100%</color>"), V(H, "Health ♡:"));
            Assert.Equal("<color=#64B5F6>100%</color>", V(H, "Stability ☖:"));
            zdo.Set(ZDOVars.s_health, 50f);
            Run("9x");
            Assert.Equal("<color=#FFEE58>50</color> <color=#808080>/</color> <color=#FAFAFA>100</color> " + M("<color=#FFEE58>50%</color>"), V(H, "Health ♡:"));
            zdo.Set(ZDOVars.s_health, 20f);
            Run("9x");
            Assert.StartsWith("<color=#EF5350>20</color>", V(H, "Health ♡:"));
        }

        [Fact]
        public void HoverRotationRowsShowEulerAndQuaternion()
        {
            // A 30° yaw gives the quaternion (0, sin 15°, 0, cos 15°) ≈ (0, 0.2588, 0, 0.9659).
            // Euler angles are printed to one decimal, quaternion parts to four.
            h.World.Placed["wood_wall"].transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            Set("Hover Panel", "ShowHoverQuaternion", true);
            Run("look=0,10", "9x");
            Assert.Equal(M("0.0°, 30.0°, 0.0°"), V(H, "Rotation ⦿:"));
            Assert.Equal(M("0.0000, 0.2588, 0.0000, 0.9659"), V(H, "Quaternion ⌘:"));
            Set("Hover Panel", "ShowHoverEuler", false);
            Run("9x");
            Assert.False(Shows(H, "Rotation ⦿:"));
        }

        [Fact]
        public void PlacementPanelFollowsTheGhost()
        {
            // The Placement panel follows the ghost: it hides without the hammer and whenever
            // ShowPanel is off.
            Run("9x");
            Assert.True(Active(L));
            Run("equip=none", "9x");
            Assert.False(Active(L));
            Run("equip=hammer", "9x");
            Assert.True(Active(L));
            Set("Placement Panel", "ShowPanel", false);
            Run("9x");
            Assert.False(Active(L));
        }

        [Fact]
        public void PlacementNameRowSaysPlacingOrEditing()
        {
            // The label reads Placing for the ghost and Editing during an F8 edit, with the prefab
            // in brackets.
            Set("Placement Panel", "ShowGhostPrefab", true);
            Run("9x");
            Assert.Equal("Wood floor (wood_floor)", V(L, "Placing ▥:"));
            Run("look=0,10", "F8", "9x");
            Assert.Equal("Wood wall (wood_wall)", V(L, "Editing ▥:"));
        }

        [Fact]
        public void PlacementRotationIsSnappedInPrecisionModeAndRawOutside()
        {
            Set("Placement Panel", "ShowGhostQuaternion", true);
            // Sixteen wheel steps at 7.5° pitch the ghost 16 × 7.5 = 120°, so the quaternion's x
            // is sin 60° ≈ 0.8660 and its w is cos 60° = 0.5. Outside precision mode, one wheel
            // step yields a raw 22.5° yaw. A terrain tool hides both rotation rows.
            Run("J", "16x wheel=1", "9x");
            Assert.Equal(M("120.0°, 0.0°, 0.0°"), V(L, "Rotation ⦿:"));
            Assert.Equal(M("0.8660, 0.0000, 0.0000, 0.5000"), V(L, "Quaternion ⌘:"));
            Run("F6", "wheel=1", "9x");
            Assert.Equal(M("0.0°, 22.5°, 0.0°"), V(L, "Rotation ⦿:"));
            Run("select=raise", "9x");
            Assert.False(Shows(L, "Rotation ⦿:") || Shows(L, "Quaternion ⌘:"));
        }

        [Fact]
        public void PlacementDistanceRowShowsDistanceAndPosition()
        {
            Run("9x");
            // Distance is printed to one decimal and position to two. With distance turned off,
            // the same row is relabelled Position and shows the position alone.
            Assert.Equal("3.6m", V(L, "Distance ➡:"));
            Set("Placement Panel", "ShowGhostWorldPosition", true);
            Run("9x");
            Assert.Equal("3.6m <color=#808080>¦</color> " + M("0.00, 0.00, 3.64"), V(L, "Distance ➡:"));
            Set("Placement Panel", "ShowGhostDistance", false);
            Run("9x");
            Assert.Equal(M("0.00, 0.00, 3.64"), V(L, "Position ➡:"));
        }

        [Fact]
        public void ShowKeymapOffDropsTheKeycapOrTheWholeRow()
        {
            // Turning the legend off drops only the keycap from a row that has a state, such as
            // Grid Snap, but hides a row that has none, such as Sample Piece.
            Set("Global Panel Legend", "GridSnap", false);
            Set("Global Panel Legend", "SamplePiece", false);
            Run("");
            Assert.Equal(Off, V(G, "Grid Snap:"));
            Assert.False(Shows(G, "Sample Piece:"));
            Set("Global Panel Legend", "GridSnap", true);
            Run("");
            Assert.Equal(K("Y") + " " + Off, V(G, "Grid Snap:"));
        }

        [Fact]
        public void KeymapDisplayPicksTheDevices()
        {
            // BothAlways joins the keyboard and gamepad labels with a grey ︙, and GamepadOnly
            // shows the pad label alone. With gamepad controls disabled, the display falls back to
            // the keyboard label. KeyboardOnly keeps showing the keyboard label even while JoyBack
            // marks the pad as in use.
            Set(Hud_, "KeymapDisplay", KeymapDisplayMode.BothAlways);
            Run("");
            Assert.Equal(K("Z <color=#808080>︙</color> " + Wheel), V(G, "Sample Piece:"));
            Set(Hud_, "KeymapDisplay", KeymapDisplayMode.GamepadOnly);
            Run("");
            Assert.Equal(K(Wheel), V(G, "Sample Piece:"));
            Set("Gamepad Bindings", "EnableGamepadControls", false);
            Run("");
            Assert.Equal(K("Z"), V(G, "Sample Piece:"));
            Set(Hud_, "KeymapDisplay", KeymapDisplayMode.KeyboardOnly);
            Set("Gamepad Bindings", "EnableGamepadControls", true);
            Run("JoyBack");
            string pad = V(G, "Sample Piece:");
            Run("W");
            Assert.Equal(K("Z"), pad);
        }

        [Fact]
        public void CurrentInputLegendFollowsTheDeviceInUse()
        {
            Run("");
            // JoyBack switches the legend to gamepad labels and W switches it back. The pad
            // strings are captured before that switch back.
            Run("JoyBack");
            string precision = V(G, "Precision:"), nudge = V(P, "Nudge:");
            Run("W");
            Assert.Equal(K(Wheel) + " " + On, precision);
            Assert.Equal(K("X+DPad Up <color=#00BFBF>▲</color>" + Bar + "X+DPad Down <color=#00BFBF>▼</color>"), nudge);
            Assert.Equal(K("F6") + " " + On, V(G, "Precision:"));
            Assert.Contains("UpArrow <", V(P, "Nudge:"));
        }

        [Fact]
        public void RebindingAKeyChangesItsLegend()
        {
            // A modifier is printed before its key and joined with +. Mouse2 reads Middle Mouse,
            // and an empty shortcut reads Unbound.
            var key = h.Setting<KeyboardShortcut>("Keyboard & Mouse Bindings", "TogglePrecisionModeKey");
            key.Value = new KeyboardShortcut(KeyCode.F6, KeyCode.LeftControl);
            Run("");
            Assert.Equal(K("LeftControl+F6") + " " + On, V(G, "Precision:"));
            key.Value = new KeyboardShortcut(KeyCode.Mouse2);
            Run("");
            Assert.Equal(K("Middle Mouse") + " " + On, V(G, "Precision:"));
            key.Value = KeyboardShortcut.Empty;
            Run("");
            Assert.Equal(K("Unbound") + " " + On, V(G, "Precision:"));
        }

        [Fact]
        public void GamepadLabelsUseTheLayerButtonStandInsAndGlyphs()
        {
            // In gamepad display, layered actions read as X+ combos, and commit joins RT with the
            // wheel glyph.
            Set(Hud_, "KeymapDisplay", KeymapDisplayMode.GamepadOnly);
            Run("look=0,10", "F8");
            Assert.Equal(K("X+LT") + " " + Off, V(G, "Freeze Ghost:"));
            Assert.Equal(K("RT" + Bar + Wheel), V(G, "Commit Edit:"));
            Assert.Equal(K("LT"), V(G, "Cancel Edit:"));
            Run("Delete", "");
            Assert.Equal(K(Wheel + Bar + "X+LS") + " ◇◇<color=#80D8FF><b>◈</b></color>◇◇", V(P, "Step Preset:"));
            Assert.Equal(K("X+RT") + " <color=#00B400><b>◀▶</b></color>", V(P, "Yaw Axis:"));
            Assert.StartsWith(K("LB+R Stick"), V(P, "Rotate:"));
            // The glyph set, sprite map and layout are global ZInput state. They are captured into
            // locals and restored before the assertions, so a failing assertion cannot leave them
            // changed. The alternate layout and glyphs then yield L1, R1 and L2 labels and a
            // sprite tag for the face button.
            ZInput.s_gamepadSpriteMap["buttonWest"] = new() { ["ps5"] = "square" };
            ZInput.CurrentGlyph = Valheim.SettingsGui.GamepadGlyphs.PlayStation;
            ZInput.SetInputLayout(InputLayout.Alternative1);
            Run("");
            string rotate = V(P, "Rotate:"), freeze = V(G, "Freeze Ghost:");
            ZInput.s_gamepadSpriteMap.Clear();
            ZInput.CurrentGlyph = Valheim.SettingsGui.GamepadGlyphs.Automatic;
            ZInput.SetInputLayout(InputLayout.Default);
            Assert.StartsWith(K("L1" + Bar + "R1"), rotate);
            Assert.Equal(K("<sprite=\"ps5\" name=\"square\">+L2") + " " + Off, freeze);
        }

        [Fact]
        public void PanelLayoutSettingsMoveResizeRecolourAndHide()
        {
            Run("look=0,10", "9x");
            // Default anchored positions, as x and y pairs, for G, P, H and L in that order.
            Assert.Equal(new[] { -380f, 100f, -40f, 100f, 225f, -30f, -110f, -150f },
                All.SelectMany(n => { Vector2 at = ((RectTransform)Panel(n).transform).anchoredPosition; return new[] { at.x, at.y }; }));
            // Moving, resizing and recolouring the Global panel applies after one frame. A font
            // size of 20 gives label and value text 20, row height 27, header 22, and a left
            // column minimum width of 160.
            Set("Global Panel", "OffsetX", -100f);
            Set("Global Panel", "FontSize", 20);
            Set("Global Panel", "BackgroundColor", Color.red);
            Run("");
            Transform root = Panel(G).transform, label = root.Find("LeftColumn").GetChild(0);
            Assert.Equal(new Vector2(-100f, 100f), ((RectTransform)root).anchoredPosition);
            Assert.Equal(Color.red, root.GetComponent<Image>().color);
            Assert.Equal(20f, label.GetComponent<TextMeshProUGUI>().fontSize);
            Assert.Equal(20f, Value(G, "Precision:").fontSize);
            Assert.Equal(27f, label.GetComponent<LayoutElement>().preferredHeight);
            Assert.Equal(22f, root.Find("FloatingHeader").GetComponent<TextMeshProUGUI>().fontSize);
            Assert.Equal(160f, root.Find("LeftColumn").GetComponent<LayoutElement>().minWidth);
            Set("Global Panel", "ShowPanel", false);
            Run("");
            Assert.False(Active(G));
        }

        [Fact]
        public void BackgroundShowsOnlyWhenOnAndNotTransparent()
        {
            // The default background is 20, 20, 20 at alpha 191 on a 64-pixel sprite shared by the
            // panels. Hiding the background takes effect at once, and so does a fully transparent
            // colour, which disables the image.
            Image image = Panel(G).GetComponent<Image>();
            Assert.True(image.enabled);
            Assert.Equal(new Color32(20, 20, 20, 191), (Color32)image.color);
            Assert.Same(image.sprite, Panel(H).GetComponent<Image>().sprite);
            Assert.Equal(64, image.sprite.texture.width);
            Set(Hud_, "ShowInfoPanelBackground", false);
            Assert.False(image.enabled);
            Set(Hud_, "ShowInfoPanelBackground", true);
            Set("Global Panel", "BackgroundColor", new Color(1f, 1f, 1f, 0f));
            Assert.False(image.enabled);
        }

        [Fact]
        public void HudColoursRethemeLabelsValuesAndEmbeddedHexes()
        {
            Run("");
            TextMeshProUGUI label = Panel(P).transform.Find("LeftColumn").GetChild(0).GetComponent<TextMeshProUGUI>();
            // The default label colour is 255, 201, 38. The colour settings change component
            // colours and also rewrite the hex codes embedded in the rich text, as the step size
            // and nudge strings show. The arrow colours stay as they were.
            Assert.Equal(new Color32(255, 201, 38, 255), (Color32)label.color);
            Set("HUD Colors", "HudLabelColor", Color.green);
            Set("HUD Colors", "HudSecondaryValueColor", Color.blue);
            Set("HUD Colors", "HudBracketColor", Color.red);
            Set("HUD Colors", "HudFineStepColor", Color.black);
            Run("");
            Assert.Equal(Color.green, label.color);
            Assert.Equal(Color.blue, Value(H, "Piece ◈:").color);
            Assert.Equal("<color=#000000><b>Fine</b></color> <color=#0000FF><color=#FF0000>【\u2009</color>7.5° <color=#FF0000>¦</color> 0.125m<color=#FF0000>\u2009】</color></color>", V(P, "Step Size:"));
            Assert.Equal("<b><color=#FF0000>〔\u2009</color>UpArrow <color=#00BFBF>▲</color> <color=#FF0000>|</color> DownArrow <color=#00BFBF>▼</color><color=#FF0000>\u2009〕</color></b>", V(P, "Nudge:"));
        }

        [Fact]
        public void NativePieceHealthBarIsHiddenOnlyWhenAsked()
        {
            Transform bar = Hud.instance.m_pieceHealthRoot;
            // The native crosshair health bar is hidden only while both
            // HideNativeCrosshairHealthBar and ShowHoverHealth are on.
            Run("look=0,10", "");
            Assert.True(bar.gameObject.activeSelf);
            Set(Hud_, "HideNativeCrosshairHealthBar", true);
            Run("");
            Assert.False(bar.gameObject.activeSelf);
            Set("Hover Panel", "ShowHoverHealth", false);
            Run("");
            Assert.True(bar.gameObject.activeSelf);
        }

        [Fact]
        public void MessagesGoTopLeftOrCentreAndAreDroppedWithoutMessageHud()
        {
            var messages = MessageHud.instance.m_messages;
            // These keys post no message. ], [ and \ each post a Step Scale message at the top
            // left, and \ resets the scale to 1x.
            Run("=", "B", "J");
            Assert.Empty(messages);
            Run("]", "[", "\\");
            Assert.Equal(new[] { "Step Scale: 2x", "Step Scale: 1x", "Step Scale: 1x" }, messages.Select(m => m.Text));
            Assert.All(messages, m => Assert.Equal(MessageHud.MessageType.TopLeft, m.Type));
            // The $msg_inuse token arrives as its display text, as a centre message.
            HudMessageUtils.ShowCenter("$msg_inuse");
            Assert.Equal(MessageHud.MessageType.Center, messages.Last().Type);
            Assert.Equal("Someone is using it", Last);
            // With MessageHud destroyed, ShowTopLeft drops the message without throwing, so the
            // list keeps its four entries.
            Object.DestroyImmediate(MessageHud.instance.gameObject);
            HudMessageUtils.ShowTopLeft("dropped");
            Assert.Equal(4, messages.Count);
        }
    }
}
