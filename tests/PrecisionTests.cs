/*
 * Drives a simulated build session frame by frame to check the precision placement keys. The wheel
 * turns the ghost by the active step about the chosen axis, and preset and scale keys change that
 * step. Arrow and page keys nudge the ghost, and toggles switch frames, roof mode and precision
 * mode. Each test calls Start, which records the un-nudged ghost position in Raw. It then feeds
 * key lines through Press and checks rotation, position, the shared build state and the last HUD
 * message. Steps seen below: Fine 7.5 degrees and 0.125, Coarse 45 degrees and 1, UltraFine 1
 * degree and 0.02.
 */
using System.Linq;
using QuaraVel.Core.State;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    /// <summary>
    /// Raw is static and rewritten by every Start, so each test must call Start before comparing
    /// against it.
    /// </summary>
    public class PrecisionTests
    {
        /// <summary>Where the camera ray puts the ghost on open ground before any nudge.</summary>
        private static Vector3 Raw;

        /// <summary>A fresh world with the ghost out on open ground (Precision Mode is on by default).</summary>
        private static Host Start()
        {
            var host = TestHost.Fresh();
            // One empty frame runs before Raw is read, so the recorded position comes from a frame
            // update.
            host.RunLine("");
            Raw = Ghost(host).position;
            return host;
        }

        /// <summary>
        /// Each line a frame, then an empty one: keys come up, and the ghost shows what the router did
        /// after this frame's ghost update.
        /// </summary>
        private static void Press(Host host, params string[] lines)
        {
            foreach (string line in lines)
            {
                host.RunLine(line);
                // The release frame means a repeated line counts as a fresh press rather than a
                // held key, which the arrow-repeat timing depends on.
                host.RunLine("");
            }
        }

        private static Transform Ghost(Host host) => host.Player.m_placementGhost.transform;

        private static string Message => MessageHud.instance.m_messages.LastOrDefault().Text;

        private static void AssertRotation(Host host, float x, float y, float z)
        {
            Quaternion rotation = Ghost(host).rotation;
            // Comparing the angle between quaternions passes equal orientations whatever Euler
            // triple they produce, e.g. yaw -22.5 against 337.5. The tolerance is 0.01 degrees.
            Assert.True(Quaternion.Angle(Quaternion.Euler(x, y, z), rotation) < 0.01f, $"rot {rotation.eulerAngles}");
        }

        private static void AssertAt(Vector3 expected, Transform ghost)
        {
            // Positions must agree within 0.002 units.
            Assert.True(Vector3.Distance(expected, ghost.position) < 0.002f, $"at {ghost.position}, not {expected}");
        }

        [Fact]
        public void WheelTurnsTheGhostByTheFineStepAboutThePitchAxisAndEqualsAddsTheStandardStep()
        {
            var host = Start();
            // J selects pitch, so Fine gives (7.5, 0, 0). The "=" key moves to the preset whose
            // 22.5-degree step makes 30, and a negative wheel subtracts that 22.5 back to 7.5.
            Press(host, "J", "wheel=1");
            AssertRotation(host, 7.5f, 0f, 0f);
            Press(host, "=", "wheel=1");
            AssertRotation(host, 30f, 0f, 0f);
            Press(host, "wheel=-1");
            AssertRotation(host, 7.5f, 0f, 0f);
        }

        [Fact]
        public void MinusAndEqualsShiftThePresetAndWrapAtBothEnds()
        {
            var host = Start();
            // Three "-" presses from Fine land on Coarse, whose yaw step is 45. One "=" from
            // Coarse wraps to UltraFine, so the next turn gives 46 and the arrow nudges 0.02.
            Press(host, "-", "-", "-");
            Assert.Equal(StepPreset.Coarse, BuildStateManager.ActiveStepPreset);
            Press(host, "wheel=1");
            AssertRotation(host, 0f, 45f, 0f);
            Press(host, "=", "wheel=1", "UpArrow");
            Assert.Equal(StepPreset.UltraFine, BuildStateManager.ActiveStepPreset);
            AssertRotation(host, 0f, 46f, 0f);
            Assert.Equal(0.02f, Vector3.Distance(Raw, Ghost(host).position), 3);
        }

        [Fact]
        public void BracketsScaleTheStepBetweenAnEighthAndEightTimesAndBackslashResetsIt()
        {
            var host = Start();
            // Each "]" doubles the scale from 1 to 2, 4 and 8, and the fourth press is held at the
            // 8x cap. Fine's 7.5 degrees and 0.125 nudge therefore become 60 degrees and 1 unit
            // along x.
            Press(host, "]", "]", "]");
            Assert.Equal("Step Scale: 8x", Message);
            Press(host, "]", "RightArrow", "wheel=1");
            Assert.Equal(8f, BuildStateManager.StepMultiplier);
            AssertRotation(host, 0f, 60f, 0f);
            AssertAt(Raw + new Vector3(1f, 0f, 0f), Ghost(host));

            Press(host, "\\");
            Assert.Equal("Step Scale: 1x", Message);
            // Four "[" presses halve 1 down to 0.125, with the last held at that floor. The two
            // "-" presses move the preset from Fine to UltraFine.
            Press(host, "[", "[", "[", "[", "-", "-");
            Assert.Equal("Step Scale: 0.125x", Message);
            Assert.Equal(0.125f, BuildStateManager.StepMultiplier);
            // UltraFine's 1 degree times 0.125 rounds to 0 and is raised to the 0.5 degree floor.
            Press(host, "wheel=1");
            AssertRotation(host, 0f, 60.5f, 0f);
        }

        [Fact]
        public void HSelectsYawWhileJAndKToggleTheirAxisWithYaw()
        {
            var host = Start();
            // K selects roll and a second K toggles back to yaw, so the two turns land on roll and
            // yaw. J selects pitch, then H returns to yaw for another yaw turn: yaw 15, roll 7.5,
            // and no axis change shows a message.
            Press(host, "K", "wheel=1");
            Assert.Equal(RotationAxis.Roll, BuildStateManager.ActiveAxis);
            Press(host, "K", "wheel=1", "J");
            Assert.Equal(RotationAxis.Pitch, BuildStateManager.ActiveAxis);
            Press(host, "H", "wheel=1");
            AssertRotation(host, 0f, 15f, 7.5f);
            Assert.Empty(MessageHud.instance.m_messages);
        }

        [Fact]
        public void ZeroSwitchesToTheLocalFrameWherePitchTurnsAboutThePiecesOwnAxis()
        {
            var host = Start();
            // In the world frame, roll and pitch of 22.5 each give (22.5, 0, 22.5). Backspace
            // clears them before "0" switches to the local frame.
            Press(host, "=", "K", "wheel=1", "J", "wheel=1");
            AssertRotation(host, 22.5f, 0f, 22.5f);

            Press(host, "Backspace", "0");
            Assert.Equal("Rotation Frame: Local", Message);
            Press(host, "K", "wheel=1", "J", "wheel=1");
            // Roll then pitch about the rolled right axis, snapped to the half-degree save grid.
            AssertRotation(host, 20.5f, 9f, 24f);
            Press(host, "0");
            Assert.Equal("Rotation Frame: World", Message);
        }

        [Fact]
        public void LTurnsRoofModeOnACornerRoofWhoseStepsFollowTheSlopes()
        {
            var host = Start();
            // Roof mode alone leaves the rotation at zero, and choosing the corner roof adds a
            // 45-degree yaw. The arrow still moves 0.125 along world z. One pitch step shows as
            // 5.5 on both pitch and roll, "9" clears that tilt, and turning roof mode off drops
            // the yaw too.
            Press(host, "L");
            Assert.Equal("Roof Mode: ON", Message);
            AssertRotation(host, 0f, 0f, 0f);

            Press(host, "select=wood_roof_corner");
            AssertRotation(host, 0f, 45f, 0f);
            Press(host, "UpArrow");
            AssertAt(Raw + new Vector3(0f, 0f, 0.125f), Ghost(host));
            Press(host, "J", "wheel=1");
            AssertRotation(host, 5.5f, 45f, 5.5f);
            Press(host, "9");
            AssertRotation(host, 0f, 45f, 0f);
            Press(host, "L");
            Assert.Equal("Roof Mode: OFF", Message);
            AssertRotation(host, 0f, 0f, 0f);
        }

        [Fact]
        public void NineResetsOnlyTheSelectedAxis()
        {
            var host = Start();
            // Yaw and roll each get one 7.5 step, and "9" clears only roll. The native count is 2
            // because every wheel press advances it, whatever the axis. Afterwards H then "9"
            // clears yaw and sets the count back to 0.
            Press(host, "wheel=1", "K", "wheel=1", "9");
            AssertRotation(host, 0f, 7.5f, 0f);
            Assert.Equal(2, host.Player.m_placeRotation);
            Press(host, "H", "9");
            AssertRotation(host, 0f, 0f, 0f);
            Assert.Equal(0, host.Player.m_placeRotation);
        }

        [Fact]
        public void BackspaceResetsEveryAxis()
        {
            var host = Start();
            // One 7.5 step goes on each axis, then Backspace zeroes all three and the native
            // count.
            Press(host, "wheel=1", "J", "wheel=1", "K", "wheel=1");
            AssertRotation(host, 7.5f, 7.5f, 7.5f);
            Press(host, "Backspace");
            AssertRotation(host, 0f, 0f, 0f);
            Assert.Equal(0, host.Player.m_placeRotation);
        }

        [Fact]
        public void SlashTurnsHalfWayRoundTheSelectedAxis()
        {
            var host = Start();
            // The "/" key adds 180 about yaw; after K selects roll, it adds 180 about roll.
            Press(host, "/");
            AssertRotation(host, 0f, 180f, 0f);
            Press(host, "K", "/");
            AssertRotation(host, 0f, 180f, 180f);
        }

        [Fact]
        public void QuoteMirrorsAcrossTheGridLineNearestTheView()
        {
            var host = Start();
            // A yaw of 22.5 at the starting view mirrors to -22.5. After looking at 90 the mirror
            // line changes, so -22.5 becomes 180 - (-22.5) = 202.5.
            Press(host, "=", "wheel=1", "'");
            AssertRotation(host, 0f, -22.5f, 0f);
            Press(host, "look=90,30", "'");
            AssertRotation(host, 0f, 202.5f, 0f);
        }

        [Fact]
        public void TurningPrecisionOnTakesOverANativeWheelTurnButNotAStaleNativeYaw()
        {
            var host = Start();
            // With precision off, two native turns give 45. F6 on keeps that yaw, and the next
            // precision turn adds 7.5 to make 52.5.
            Press(host, "F6", "wheel=1", "wheel=1");
            AssertRotation(host, 0f, 45f, 0f);
            Press(host, "F6");
            AssertRotation(host, 0f, 45f, 0f);
            Press(host, "wheel=1");
            AssertRotation(host, 0f, 52.5f, 0f);

            // The wheel also moved the native count to 3 (67.5 degrees); without a native-only turn
            // the next F6 on keeps the precision yaw.
            Press(host, "F6");
            AssertRotation(host, 0f, 67.5f, 0f);
            // Turning precision off shows the native count of 3 as 67.5; turning it on again
            // restores the precision yaw of 52.5.
            Press(host, "F6");
            AssertRotation(host, 0f, 52.5f, 0f);
        }

        [Fact]
        public void ANativeCopyHandsItsYawToThePrecisionRotation()
        {
            var host = Start();
            // A 7.5 precision turn is followed by Mouse2, which copies the placed corner roof
            // being looked at. Its 90-degree yaw replaces the 7.5, and the next turn makes 97.5.
            Press(host, "wheel=1", "look=57,8", "Mouse2", "");
            Assert.Equal("wood_roof_corner", host.Player.m_placementGhost.name);
            AssertRotation(host, 0f, 90f, 0f);
            Press(host, "wheel=1");
            AssertRotation(host, 0f, 97.5f, 0f);
        }

        [Fact]
        public void CanRotatePieceIsForcedTrueForATerrainToolOnlyWhileEditing()
        {
            var host = Start();
            // A terrain tool reports it can't rotate, so the wheel leaves it at zero. Editing a
            // placed wall with F8 forces CanRotatePiece true.
            Press(host, "select=raise", "wheel=1");
            Assert.False(host.Player.CanRotatePiece());
            AssertRotation(host, 0f, 0f, 0f);
            Press(host, "look=0,12", "F8");
            Assert.StartsWith("Editing Wood wall", Message);
            Assert.True(host.Player.CanRotatePiece());
        }

        [Fact]
        public void F6TogglesPrecisionModeDropsTheNudgeAndIsRefusedWhileEditing()
        {
            var host = Start();
            Assert.True(BuildStateManager.IsPrecisionModeActive);
            // Turning precision off drops the UpArrow nudge. While off, J keeps yaw, the arrow
            // doesn't move the ghost and the wheel turns by the native 22.5.
            Press(host, "UpArrow", "F6");
            Assert.Equal("Precision Mode: OFF", Message);
            AssertAt(Raw, Ghost(host));
            Press(host, "J", "UpArrow", "wheel=1");
            Assert.Equal(RotationAxis.Yaw, BuildStateManager.ActiveAxis);
            AssertAt(Raw, Ghost(host));
            AssertRotation(host, 0f, 22.5f, 0f);

            Press(host, "F6");
            Assert.Equal("Precision Mode: ON", Message);
            // While a wall is being edited, F6 is refused, so the mode stays on and the editing
            // message stays last.
            Press(host, "look=0,12", "F8", "F6");
            Assert.True(BuildStateManager.IsPrecisionModeActive);
            Assert.StartsWith("Editing", Message);

            // The default is read when the local player is set, so clearing it and calling
            // SetLocalPlayer turns the mode off.
            host.Setting<bool>("Precision Settings", "EnablePrecisionModeByDefault").Value = false;
            host.Player.SetLocalPlayer();
            Assert.False(BuildStateManager.IsPrecisionModeActive);
        }

        [Fact]
        public void EnablePrecisionOffLeavesTheWheelToTheGameAndRefusesF6()
        {
            var host = Start();
            // With the master switch off, no key shows a message and F6 can't turn precision on.
            // The wheel turns by the native 22.5, and the arrow leaves the ghost at Raw.
            host.Setting<bool>("General", "EnablePrecision").Value = false;
            Press(host, "F6", "J", "wheel=1", "UpArrow");
            Assert.Empty(MessageHud.instance.m_messages);
            Assert.False(BuildStateManager.IsPrecisionModeActive);
            AssertRotation(host, 0f, 22.5f, 0f);
            AssertAt(Raw, Ghost(host));
        }

        [Fact]
        public void HoldingAnArrowNudgesAtOnceThenEveryTwelveHundredthsOfASecond()
        {
            var host = Start();
            // A count prefix holds the key for that many consecutive frames; the empty line
            // releases it.
            host.RunLine("10x UpArrow");
            host.RunLine("");
            // Frames 1, 5 and 9 of the ten (0.12 s is 3.6 frames at 1/30 s).
            AssertAt(Raw + new Vector3(0f, 0f, 0.375f), Ghost(host));

            // Released in between, the next press steps at once.
            Press(host, "Home", "DownArrow", "DownArrow");
            AssertAt(Raw - new Vector3(0f, 0f, 0.25f), Ghost(host));

            // Four held wheel frames of 7.5 make a 30-degree yaw. One RightArrow and two LeftArrow
            // presses net one 0.125 step left, and PageUp with two PageDown presses nets one step
            // down.
            Press(host, "Home", "2x wheel=1", "2x wheel=1", "RightArrow", "LeftArrow", "LeftArrow", "PageUp", "PageDown", "PageDown");
            // In the ghost's own frame: it turned 30 degrees, so its right is 30 degrees off world x.
            AssertAt(Raw - 0.125f * new Vector3(Mathf.Cos(Mathf.PI / 6f), 1f, -0.5f), Ghost(host));
        }

        [Fact]
        public void EndSwitchesTheNudgeFrameToWorldAxes()
        {
            var host = Start();
            // Two "=" presses from Fine reach Coarse, and two wheel frames of 45 make 90 yaw, so
            // the ghost's right is world -z and one nudge of 1 goes there. After End, the same key
            // moves 1 along world x.
            Press(host, "=", "=", "2x wheel=1", "RightArrow");
            AssertAt(Raw + new Vector3(0f, 0f, -1f), Ghost(host));
            Press(host, "End", "RightArrow");
            Assert.Equal("Nudge Frame: World", Message);
            AssertAt(Raw + new Vector3(1f, 0f, -1f), Ghost(host));
            Press(host, "End");
            Assert.Equal("Nudge Frame: Local", Message);
        }

        [Fact]
        public void HomeBringsTheNudgedGhostOrEditedPieceBack()
        {
            var host = Start();
            // Home removes both the forward and the upward nudge.
            Press(host, "UpArrow", "PageUp", "Home");
            AssertAt(Raw, Ghost(host));

            Transform wall = host.World.Placed["wood_wall"].transform;
            // While editing the wall at (0, 0, 6), two PageUp nudges of 0.125 lift the wall itself
            // by 0.25, and Home puts it back.
            Press(host, "look=0,12", "F8", "PageUp", "PageUp");
            AssertAt(new Vector3(0f, 0.25f, 6f), wall);
            Press(host, "Home");
            AssertAt(new Vector3(0f, 0f, 6f), wall);
        }

        [Fact]
        public void ChoosingAnotherPieceClearsTheNudgeButReselectingKeepsIt()
        {
            var host = Start();
            // Selecting wood_floor again keeps the 0.125 nudge, while choosing wood_wall, a
            // different piece, starts un-nudged.
            Press(host, "UpArrow", "select=wood_floor");
            AssertAt(Raw + new Vector3(0f, 0f, 0.125f), Ghost(host));
            Press(host, "select=wood_wall");
            Assert.Equal("wood_wall", host.Player.m_placementGhost.name);
            AssertAt(Raw, Ghost(host));
        }

        [Fact]
        public void F10ResetsEveryBuildSetting()
        {
            var host = Start();
            // Preset, scale, both frames, roof mode, axis, rotation and nudge are all changed
            // before F10. The tuples below list the defaults it restores.
            Press(host, "=", "]", "0", "End", "L", "K", "wheel=1", "UpArrow", "F10");
            Assert.Equal("Build settings reset", Message);
            AssertRotation(host, 0f, 0f, 0f);
            AssertAt(Raw, Ghost(host));
            Assert.Equal((StepPreset.Fine, 1f, RotationAxis.Yaw, false),
                (BuildStateManager.ActiveStepPreset, BuildStateManager.StepMultiplier, BuildStateManager.ActiveAxis, BuildStateManager.IsRoofModeActive));
            Assert.Equal((RotationFrame.World, TranslationFrame.Local),
                (BuildStateManager.ActiveRotationFrame, BuildStateManager.ActiveTranslationFrame));
        }
    }
}
