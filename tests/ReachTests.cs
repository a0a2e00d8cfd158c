/*
 * Covers extended avatar reach, crafting-station range checks and piece or rotation sampling,
 * using a host driven by RunLine input lines. Press taps a key by running its line and then an
 * empty line, so the key is released before the next input. FarFromTheWall and AtTheRoof build
 * fresh worlds aimed at known pieces. Results are read from the newest HUD message, the selected
 * build prefab, the ghost's transform and Unity's destroyed-object check on the placed pieces.
 */
using System;
using System.Linq;
using QuaraVel.Configuration;
using QuaraVel.Core.State;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class ReachTests
    {
        private const string Roof = "Sampled: Wood corner roof";
        /// <summary>
        /// Appended to the sample message when rotation is copied along with the piece.
        /// </summary>
        private const string RoofAngles = " (0 deg, 90 deg, 0 deg)";

        private static string Last => MessageHud.instance.m_messages.Last().Text;

        private static void Press(Host host, string line)
        {
            host.RunLine(line);
            host.RunLine("");
        }

        /// <summary>A fresh world, the player 10 m from the wall (beyond the game's 8 m) and aiming at it.</summary>
        private static Host FarFromTheWall(bool extended)
        {
            var host = TestHost.Fresh();
            host.Setting<bool>("General", "EnableExtendedAvatarReach").Value = extended;
            // Moved back to z -4 and aimed with look=0,2. The wall is then out of the game's own
            // reach, and the following empty line lets a frame run with that aim.
            host.Player.transform.position = new Vector3(0f, 0f, -4f);
            host.RunLine("look=0,2");
            host.RunLine("");
            return host;
        }

        /// <summary>A fresh world aiming at the corner roof (yaw 90).</summary>
        private static Host AtTheRoof()
        {
            var host = TestHost.Fresh();
            host.RunLine("look=59,15");
            return host;
        }

        private static string Selected(Host host) => host.Player.m_buildPieces.GetSelectedPrefab().name;

        [Fact]
        public void ExtendedReachEditsAndRemovesAWallBeyondTheGamesReach()
        {
            var host = FarFromTheWall(false);
            GameObject wall = host.World.Placed["wood_wall"];
            // Without the setting, the placement ray finds nothing, F8 refuses with its message,
            // and Mouse1 leaves the wall standing. Unity objects compare false once destroyed.
            Assert.Equal(Player.PlacementStatus.NoRayHits, host.Player.m_placementStatus);
            Press(host, "F8");
            Assert.Equal("Aim at a placed piece to edit.", Last);
            Press(host, "Mouse1");
            Assert.True(wall);

            host = FarFromTheWall(true);
            wall = host.World.Placed["wood_wall"];
            // With extended reach, the ghost reaches z 5.875 in front of the wall, and the wall
            // can be edited and then removed.
            Assert.Equal(5.875f, host.Player.m_placementGhost.transform.position.z, 2);
            Press(host, "F8");
            Assert.StartsWith("Editing Wood wall", Last);
            Press(host, "Delete");
            Press(host, "Mouse1");
            Assert.False(wall);
            // The player's max place distance is still the game's 8 afterwards, so the wider reach
            // applies only while the action runs.
            Assert.Equal(8f, host.Player.m_maxPlaceDistance);
        }

        [Fact]
        public void ExtendedReachCopiesAFarPieceAndTheBuildCameraReachesWithoutTheSetting()
        {
            var host = FarFromTheWall(true);
            // The native copy (Mouse2) also reaches the far wall.
            Press(host, "Mouse2");
            Assert.Equal("wood_wall", Selected(host));

            host = FarFromTheWall(false);
            // The build camera (B) reaches the wall even with the setting off.
            Press(host, "B");
            Assert.True(BuildStateManager.IsBuildCameraActive);
            Assert.Equal(5.875f, host.Player.m_placementGhost.transform.position.z, 2);
        }

        [Fact]
        public void ReachIsRestoredWhenTheMethodThrows()
        {
            var host = FarFromTheWall(true);
            var area = new GameObject("NoBuild");
            // Places a Location named "NoBuild" near the wall's position.
            area.AddComponent<Location>().transform.position = new Vector3(0f, 0f, 6f);
            // Nulling the message list makes the removal throw partway through. The test checks
            // that reach is restored to 8 even then.
            MessageHud.instance.m_messages = null;
            Assert.Throws<NullReferenceException>(() => host.Frame("Mouse1"));
            Assert.Equal(8f, host.Player.m_maxPlaceDistance);
        }

        [Fact]
        public void OutOfTheStationsRangePlacingIsRefusedUnlessTheSettingOrTheBuildCameraChecksAtTheGhost()
        {
            var host = TestHost.Fresh();
            // Counts placed floors by instance name, so each assertion measures exactly one
            // placement.
            int Floors() => ZNetScene.instance.GetInstances().Count(v => v.name == "wood_floor");
            int count = Floors();
            // At z -25.3 the player is out of the station's range. Placing is refused with the
            // ghost in its normal state, after an arrow press, and after F7 freezes it.
            host.Player.transform.position = new Vector3(0f, 0f, -25.3f);
            foreach (string line in new[] { "", "UpArrow", "F7" })
            {
                Press(host, line);
                Press(host, "Mouse0");
                Assert.Equal("Needs a crafting station in range", Last);
                Assert.Equal(count, Floors());
            }

            // With the check made at the ghost's position, the same click places one floor.
            host.Setting<bool>("General", "ValidateStationRangeAtPieceLocation").Value = true;
            Press(host, "Mouse0");
            Assert.Equal(count + 1, Floors());
            host.Setting<bool>("General", "ValidateStationRangeAtPieceLocation").Value = false;
            // With the setting off again, the build camera checks at the ghost and places a second
            // floor.
            Press(host, "B");
            Press(host, "RightArrow");
            Press(host, "Mouse0");
            Assert.Equal(count + 2, Floors());
        }

        [Fact]
        public void RemovingChecksTheStationAtTheRemovedPieceNotTheFrozenGhost()
        {
            var host = TestHost.Fresh();
            host.Setting<bool>("General", "ValidateStationRangeAtPieceLocation").Value = true;
            // The floor sits in station range while the player does not. The ghost is frozen while
            // aiming away (look=170), then the aim turns to the floor.
            GameObject floor = ZNetScene.instance.Spawn("wood_floor", new Vector3(0f, 0f, -21.7f), Quaternion.identity);
            host.Player.transform.position = new Vector3(0f, 0f, -25.3f);
            host.RunLine("look=170,30");
            host.RunLine("");
            Press(host, "F7");
            host.RunLine("look=0,30");
            host.RunLine("");
            Press(host, "Mouse1");
            // Removal checks the station at the floor itself, so the floor is removed even though
            // the frozen ghost is elsewhere.
            Assert.False(floor);
        }

        [Fact]
        public void ZNAndSemicolonSampleTheAimedPiece()
        {
            var host = AtTheRoof();
            // Z samples only the piece and leaves the yaw at 0. N then copies the roof's 90 degree
            // yaw. The semicolon does both in one press and appends the angles to the message.
            Press(host, "Z");
            Assert.Equal(Roof, Last);
            Assert.Equal("wood_roof_corner", Selected(host));
            Assert.Equal(0f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
            Press(host, "N");
            Assert.Equal("Copied rotation (0 deg, 90 deg, 0 deg) from Wood corner roof", Last);
            Assert.Equal(90f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);

            host = AtTheRoof();
            Press(host, ";");
            Assert.Equal(Roof + RoofAngles, Last);
            Assert.Equal("wood_roof_corner", Selected(host));
            Assert.Equal(90f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void NInRoofModeKeepsTheCornerRoofsTurn()
        {
            var host = AtTheRoof();
            Press(host, "Z");
            // L changes the sampled corner roof's yaw from 0 to 45. N is then followed by an extra
            // frame, after which the yaw reads the roof's 90.
            Press(host, "L");
            Assert.Equal(45f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
            Press(host, "N");
            host.RunLine("");
            Assert.Equal(90f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void SamplingRefusesWithItsMessage()
        {
            var host = TestHost.Fresh();
            // A steep downward look aims at no piece, which gives the first refusal.
            host.RunLine("look=0,80");
            Press(host, "Z");
            Assert.Equal("Aim at a placed piece to sample.", Last);
            host.RunLine("look=59,15");
            GameObject roof = host.World.PieceTable.m_pieces[2];
            // The roof is removed from the tool's piece table for the second refusal, then put
            // back.
            host.World.PieceTable.m_pieces.Remove(roof);
            Press(host, ";");
            Assert.Equal("'Wood corner roof' is not in the equipped tool's build menu.", Last);
            host.World.PieceTable.m_pieces.Add(roof);
            // Selecting column 9 leaves no selected piece for N to copy onto.
            host.Player.SetSelectedPiece(new Vector2Int(9, 0));
            Press(host, "N");
            Assert.Equal("Select a build piece first to copy rotation onto.", Last);
        }

        [Fact]
        public void SamplingNeedsPrecisionNoEditAndTheCustomCopy()
        {
            var host = AtTheRoof();
            // Z is refused in three states: with custom copy disabled, while editing (F8), and
            // with precision off (F6). The selection stays on the starting wood_floor.
            Setting(host).Value = PrecisionCopyMode.DisableCustom;
            Press(host, "Z");
            Setting(host).Value = PrecisionCopyMode.SideBySide;
            Press(host, "F8");
            Press(host, "Z");
            Press(host, "Delete");
            Press(host, "F6");
            Press(host, "Z");
            Assert.Equal("Precision Mode: OFF", Last);
            Assert.DoesNotContain(MessageHud.instance.m_messages, m => m.Text.StartsWith("Sampled"));
            Assert.Equal("wood_floor", Selected(host));
        }

        [Fact]
        public void Mouse2FollowsTheCopySetting()
        {
            // SideBySide copies without a message, OverrideNative copies and posts exactly one
            // message, and DisableNative leaves the native copy doing nothing.
            foreach (var mode in new[] { PrecisionCopyMode.SideBySide, PrecisionCopyMode.OverrideNative, PrecisionCopyMode.DisableNative })
            {
                var host = AtTheRoof();
                Setting(host).Value = mode;
                int shown = MessageHud.instance.m_messages.Count;
                Press(host, "Mouse2");
                host.RunLine("");
                bool copied = mode != PrecisionCopyMode.DisableNative;
                Assert.Equal(copied ? "wood_roof_corner" : "wood_floor", Selected(host));
                Assert.Equal(copied ? 90f : 0f, host.Player.m_placementGhost.transform.eulerAngles.y, 3);
                Assert.Equal(mode == PrecisionCopyMode.OverrideNative ? 1 : 0, MessageHud.instance.m_messages.Count - shown);
            }

            var off = AtTheRoof();
            Setting(off).Value = PrecisionCopyMode.OverrideNative;
            // With precision off, the override mode still copies, but its own message is not
            // posted. The last message is still F6's.
            Press(off, "F6");
            Press(off, "Mouse2");
            Assert.Equal("wood_roof_corner", Selected(off));
            Assert.Equal("Precision Mode: OFF", Last);

            var edit = AtTheRoof();
            Press(edit, "F8");
            // While a piece is being edited, CopyPiece returns false and the selection does not
            // change.
            Assert.False(edit.Player.CopyPiece());
            Assert.Equal("wood_floor", Selected(edit));
        }

        private static BepInEx.Configuration.ConfigEntry<PrecisionCopyMode> Setting(Host host) =>
            host.Setting<PrecisionCopyMode>("Precision Settings", "PrecisionCopyBehavior");
    }
}
