/*
 * Drives the builder's radial menu and gamepad layer through a test host that advances one frame
 * per Frame call, holding the named inputs for that frame. Entries are picked with "radial=n"
 * lines, and stick or camera moves use "rstick=" and "look=" lines. Results are read back through
 * small helpers: Page turns the open radial into its title plus each element's name and subtitle,
 * Message takes the newest HUD message, Panel reads an info panel's text, and GhostZ and Pieces
 * measure the placement ghost and the spawned instances. The helpers read the HUD, message and
 * scene singletons rather than a host.
 */
using System.Linq;
using QuaraVel.Example;
using TMPro;
using UnityEngine;
using Valheim.UI;
using Xunit;

namespace QuaraVel.Tests
{
    public class RadialGamepadTests
    {
        /// <summary>
        /// Evaluated on every access, so it returns the menu of whatever HUD instance exists at
        /// that moment.
        /// </summary>
        private static RadialBase Radial => Hud.instance.m_radialMenu;

        /// <summary>
        /// Example: the Grid page renders as "Grid: Grid Snap (Off) | Grid Overlay (Off) | ...". An
        /// element with an empty name and subtitle renders as " ()", which produces the double
        /// spaces in the unavailable-slot test.
        /// </summary>
        private static string Page => Radial.Active
            ? Radial.m_elementInfo.m_title.text + ": " + string.Join(" | ", Radial.Elements.Select(e => $"{e.Name} ({e.SubTitle})"))
            : "closed";

        /// <summary>
        /// Last() throws on an empty list, so this is read only after an action that posts a
        /// message.
        /// </summary>
        private static string Message => MessageHud.instance.m_messages.Last().Text;

        /// <summary>
        /// The lookup name is built from the short name, so Panel("Precision") finds
        /// "MBH_PrecisionInfoPanel" under the HUD transform.
        /// </summary>
        private static string Panel(string name) =>
            Screen.PanelText(Screen.FindPanel(Hud.instance.transform, "MBH_" + name + "InfoPanel").transform);

        private static float GhostZ(Host host) => host.Player.m_placementGhost.transform.position.z;

        /// <summary>
        /// Counts every scene instance, not only build pieces, so tests compare it against a
        /// baseline taken earlier on the same host.
        /// </summary>
        private static int Pieces => ZNetScene.instance.GetInstances().Count;

        /// <summary>F4, then element index of each page in turn.</summary>
        private static Host Open(params int[] path)
        {
            var host = TestHost.Fresh();
            // F4 opens the root page on this frame. Each index that follows is picked on its own
            // frame, so Open(1, 0) opens Rotation and then activates that page's first entry.
            host.Frame("F4");
            foreach (int index in path)
            {
                host.Frame("radial=" + index);
            }

            return host;
        }

        [Fact]
        public void F4OpensTheMasterBuilderRootWithItsEightSlots()
        {
            Open();
            // The root keeps eight slots in a fixed order. Other tests rely on this order: 1
            // Rotation, 2 Nudge, 3 Step, 4 Grid, 5 Sample, 6 Edit.
            Assert.Equal("Master Builder: Precision (On) | Rotation () | Nudge () | Step () | Grid () | Sample () | Edit () | Build Camera (Off)", Page);
        }

        [Fact]
        public void TapOfTheLayerButtonOpensTheRadial()
        {
            var host = TestHost.Fresh();
            // The menu opens when the layer button is released, not when it is pressed. It stays
            // closed on the press frame and opens on the following empty frame.
            host.Frame("JoyButtonX");
            Assert.Equal("closed", Page);
            host.Frame();
            Assert.StartsWith("Master Builder: Precision (On)", Page);
        }

        [Fact]
        public void UnavailableRootEntriesKeepTheirSlotEmptyAndNoneAvailableOpensNothing()
        {
            var host = TestHost.Fresh();
            // After F6 switches precision off, only Precision, Grid and Build Camera keep their
            // labels. The other slots stay in place as empty entries, so the slot indexes do not
            // shift.
            host.Frame("F6");
            host.Frame("F4");
            Assert.Equal("Master Builder: Precision (Off) |  () |  () |  () | Grid () |  () |  () | Build Camera (Off)", Page);

            host = TestHost.Fresh();
            // With all three feature switches off, no root entry is available and F4 leaves the
            // menu closed.
            host.Setting<bool>("General", "EnablePrecision").Value = false;
            host.Setting<bool>("General", "EnableGrid").Value = false;
            host.Setting<bool>("General", "EnableBuildCamera").Value = false;
            host.Frame("F4");
            Assert.Equal("closed", Page);
        }

        [Fact]
        public void RotationPageTogglesStayOpenAndOneShotsClose()
        {
            Open(1, 0);
            Assert.Equal("Rotation: Rotation Frame (Local) | Roof Mode (Off) | Reset Axis (Yaw) | Reset All Axes () | Mirror Rotation () | Flip Axis (Yaw)", Page);
            // Index 0 on the Rotation page is a toggle: it posts its message and the page stays
            // open.
            Assert.Equal("Rotation Frame: Local", Message);
            // Index 3 is Reset All Axes, a one-shot action, which closes the menu.
            Hud.instance.m_radialMenu.InteractWith(3);
            Assert.Equal("closed", Page);
        }

        [Fact]
        public void NudgePageCyclesTheNudgeFrame()
        {
            Open(2, 0);
            Assert.Equal("Nudge: Nudge Frame (World) | Reset Nudge ()", Page);
            Assert.Equal("Nudge Frame: World", Message);
        }

        [Fact]
        public void StepPageDoublesTheStepAndShiftsThePreset()
        {
            // Index 2 on the Step page is Double Step, which sets the scale to 2x.
            Open(3, 2);
            Assert.Equal("Step Scale: 2x", Message);
            Radial.InteractWith(0);
            // After Larger Step, the preset entries read Standard while the scale entries still
            // read 2x, so a preset change keeps the scale.
            Assert.Equal("Step: Larger Step (Standard) | Smaller Step (Standard) | Double Step (2x) | Halve Step (2x) | Reset Step Scale (2x)", Page);
        }

        [Fact]
        public void GridPageTurnsSnapOnAndKeepsThePageOpen()
        {
            var host = Open(4);
            Assert.Equal("Grid: Grid Snap (Off) | Grid Overlay (Off) | Grid Frame (World) | Grid Surface (Terrain) | Grid Size (1.0m)", Page);
            // The pick is made on this frame. The snap message and the "(On)" subtitle are checked
            // only after the following empty frame.
            host.Frame("radial=0");
            host.Frame();
            Assert.Equal("Grid Snap: ON", Message);
            Assert.StartsWith("Grid: Grid Snap (On) |", Page);
            // With snap on, the ghost's z lands on exactly 4 within three decimals.
            Assert.Equal(4f, GhostZ(host), 3);
        }

        [Fact]
        public void SamplePageSamplesTheAimedPieceAndCloses()
        {
            var host = TestHost.Fresh();
            // Aims at the placed wall before opening, so Sample Piece has a target.
            host.Frame("look=0,10");
            host.Frame("F4");
            host.Frame("radial=5");
            Assert.Equal("Sample: Sample Piece () | Sample Rotation () | Sample Both ()", Page);
            host.Frame("radial=0");
            Assert.Equal("Sampled: Wood wall", Message);
            Assert.Equal("closed", Page);
            // Sampling replaces the ghost with the wall prefab and closes the menu.
            Assert.Equal("wood_wall", Utils.GetPrefabName(host.Player.m_placementGhost));
        }

        [Fact]
        public void EditPageFreezesTheGhost()
        {
            Open(6, 0);
            Assert.Equal("Edit: Freeze Ghost (On) | Edit Piece (Off) | Reset Settings ()", Page);
            Assert.Equal("Freeze Ghost: ON", Message);
        }

        [Fact]
        public void EntryLabelShowsNameAndStatusAndFollowsTheIconColour()
        {
            var host = Open(4);
            RadialMenuElement snap = Radial.Elements[0];
            // Each element carries an added "MBH_Label" child whose text uses a TextMeshPro size
            // tag to show the status below the name.
            var label = snap.transform.Find("MBH_Label").GetComponent<TextMeshProUGUI>();
            Assert.Equal("Grid Snap\n<size=80%>Off</size>", label.text);
            // The stock icon is hidden, but its colour still drives the label. After one frame the
            // label shows red.
            Assert.False(snap.m_icon.gameObject.activeSelf);
            snap.m_icon.color = Color.red;
            host.Frame();
            Assert.Equal(Color.red, Radial.Elements[0].transform.Find("MBH_Label").GetComponent<TextMeshProUGUI>().color);

            Open();
            // Root entries have no status, so their label is the bare name.
            Assert.Equal("Grid", Radial.Elements[4].transform.Find("MBH_Label").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void F4AgainLayerButtonBackAndDeathClose()
        {
            // Four ways to close: F4 again after a frame, a layer-button tap, B (the first B on a
            // sub-page returns to the root and a second one closes), and the player's death.
            var host = Open();
            host.Frame();
            host.Frame("F4");
            Assert.Equal("closed", Page);

            host = Open();
            host.Frame("JoyButtonX");
            host.Frame();
            Assert.Equal("closed", Page);

            host = Open(4);
            host.Frame("JoyButtonB");
            Assert.StartsWith("Master Builder:", Page);
            host.Frame();
            host.Frame("JoyButtonB");
            Assert.Equal("closed", Page);

            host = Open();
            host.Frame("die");
            Assert.Equal("closed", Page);
        }

        [Fact]
        public void WhileOpenPlacementAndListedPadButtonsAreHeldBack()
        {
            var host = Open();
            int pieces = Pieces;
            // While the menu is open, the place click and the left trigger are swallowed:
            // JoyRemove reads false and no instance is added.
            host.Frame("Mouse0");
            host.Frame("JoyLTrigger");
            Assert.False(ZInput.GetButton("JoyRemove"));
            Assert.Equal(pieces, Pieces);

            host.Frame("F4");
            // The test closes with F4 and runs eight empty frames before Mouse0 is allowed to
            // place one piece.
            for (int i = 0; i < 8; i++) host.Frame();
            host.Frame("Mouse0");
            Assert.Equal(pieces + 1, Pieces);
        }

        [Fact]
        public void LayerWithDPadUpNudgesForwardAndHoldsBackTheDPadAction()
        {
            var host = TestHost.Fresh();
            host.Frame("JoyButtonX");
            float z = GhostZ(host);
            // With the layer held, DPad Up nudges the ghost forward by 0.125 and the game never
            // sees JoyAltPlace.
            host.Frame("JoyButtonX", "JoyDPadUp");
            Assert.False(ZInput.GetButton("JoyAltPlace"));
            host.Frame("JoyButtonX");
            Assert.Equal(z + 0.125f, GhostZ(host), 3);

            host.Frame();
            // Without the layer, DPad Up reaches the game as JoyAltPlace and the ghost stays where
            // the nudge left it.
            host.Frame("JoyDPadUp");
            host.Frame("JoyDPadUp");
            Assert.True(ZInput.GetButton("JoyAltPlace"));
            Assert.Equal(z + 0.125f, GhostZ(host), 3);
        }

        [Fact]
        public void LayerChordsOnTriggersAndStickRunTheirActionsNotTheBaseButtons()
        {
            var host = TestHost.Fresh();
            int pieces = Pieces;
            host.Frame("JoyButtonX");
            // Layer chords replace the base buttons: the right trigger selects pitch instead of
            // placing, the stick click changes the step size, and the left trigger freezes the
            // ghost.
            host.Frame("JoyButtonX", "JoyRTrigger");
            Assert.False(ZInput.GetButton("JoyPlace"));
            Assert.Contains("▲▼ Pitch", Panel("Precision"));
            host.Frame("JoyButtonX", "JoyLStick");
            Assert.Contains("Step Size: Standard", Panel("Precision"));
            host.Frame("JoyButtonX", "JoyLTrigger");
            Assert.Equal("Freeze Ghost: ON", Message);
            // Releasing the layer after a chord does not open the radial, and nothing was placed.
            host.Frame();
            Assert.Equal(pieces, Pieces);
            Assert.Equal("closed", Page);
        }

        [Fact]
        public void JoyRotateWithRightStickOrOtherLayoutButtonsTurnsByOneStep()
        {
            var host = TestHost.Fresh();
            // The bumper together with the right stick held left for two frames turns the ghost by
            // exactly one step of 7.5 degrees.
            host.Frame("JoyLBumper", "rstick=-1,0");
            host.Frame("JoyLBumper", "rstick=-1,0");
            host.Frame();
            Assert.Equal(7.5f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);

            // The input layout is global, so the finally block restores Default to keep later
            // tests unaffected.
            ZInput.SetInputLayout(InputLayout.Alternative1);
            try
            {
                // In this layout the bumper alone turns one step the other way, bringing 7.5 back
                // to 0.
                host.Frame("JoyLBumper");
                host.Frame();
                Assert.Equal(0f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
            }
            finally
            {
                ZInput.SetInputLayout(InputLayout.Default);
            }
        }

        [Fact]
        public void JoyPlaceCommitsAndAShortJoyRemoveTapCancelsAnEdit()
        {
            var host = TestHost.Fresh();
            host.Frame("look=0,10");
            // F8 starts editing the aimed wall, and the right trigger commits the edit.
            host.Frame("F8");
            host.Frame();
            host.Frame("JoyRTrigger");
            Assert.Equal("Piece edit saved.", Message);

            host.Frame("F8");
            // A one-frame press of the left trigger followed by release cancels the edit.
            host.Frame("JoyLTrigger");
            host.Frame();
            Assert.Equal("Piece edit canceled.", Message);

            host.Frame("F8");
            // Holding the trigger for twelve frames is not a tap. No cancel message appears, and
            // the last message is still the one posted by F8.
            for (int i = 0; i < 12; i++) host.Frame("JoyLTrigger");
            host.Frame();
            Assert.StartsWith("Editing Wood wall", Message);
        }

        [Fact]
        public void TapLongerThanThresholdOrWithAChordDoesNotOpen()
        {
            var host = TestHost.Fresh();
            // Eleven held frames exceed the tap limit, so the release does not open the menu.
            for (int i = 0; i < 11; i++) host.Frame("JoyButtonX");
            host.Frame();
            Assert.Equal("closed", Page);

            host.Frame("JoyButtonX");
            // A chord during the press also stops the release from opening the menu.
            host.Frame("JoyButtonX", "JoyDPadDown");
            host.Frame();
            Assert.Equal("closed", Page);
        }

        [Fact]
        public void GamepadControlsOffTurnsTheLayerOff()
        {
            var host = TestHost.Fresh();
            // With gamepad controls off, the layer does nothing: no radial, no nudge, and the
            // Precision legend drops its "X+" chord hints.
            host.Setting<bool>("Gamepad Bindings", "EnableGamepadControls").Value = false;
            host.Frame();
            float z = GhostZ(host);
            host.Frame("JoyButtonX");
            host.Frame();
            Assert.Equal("closed", Page);
            host.Frame("JoyButtonX");
            host.Frame("JoyButtonX", "JoyDPadUp");
            host.Frame("JoyButtonX", "JoyDPadUp");
            Assert.Equal(z, GhostZ(host), 3);
            Assert.DoesNotContain("X+", Panel("Precision"));
        }

        [Fact]
        public void LegendsFollowTheDeviceInUse()
        {
            var host = TestHost.Fresh();
            host.Frame();
            // Legends follow the most recent device: keyboard names at first, pad names after any
            // pad button, keyboard names again after W.
            Assert.Contains("UpArrow ▲", Panel("Precision"));
            host.Frame("JoyButtonA");
            Assert.Contains("X+DPad Up ▲", Panel("Precision"));
            Assert.Contains("🛞 X", Panel("Global"));
            host.Frame("W");
            Assert.Contains("F6", Panel("Global"));
        }
    }
}
