/*
 * Exercises placement edits in a TestHost world. F7 freezes the ghost. F8 edits a placed piece: it
 * hides the ghost, then nudges and turns the piece itself, and Insert commits the edit while
 * Delete cancels it. Results are read from the last HUD message, the instances ZNetScene lists by
 * prefab name, and BuildStateManager.EditState. A nudge moves 0.125 m along the current heading
 * and a wheel step turns 7.5°, which the asserted poses follow.
 */
using System.Linq;
using QuaraVel.Core.State;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class EditTests
    {
        /// <summary>
        /// Most outcomes, refusals included, are read from the newest HUD message.
        /// </summary>
        private static string Last => MessageHud.instance.m_messages.Last().Text;

        /// <summary>
        /// Picks out instances whose name equals the prefab name, so the count shows whether a
        /// commit replaced the piece or left an extra one.
        /// </summary>
        private static GameObject[] Placed(string prefab) =>
            ZNetScene.instance.GetInstances().Where(v => v.name == prefab).Select(v => v.gameObject).ToArray();

        /// <summary>A key pressed for one frame, then let go for one.</summary>
        private static void Press(Host host, string line)
        {
            host.RunLine(line);
            host.RunLine("");
        }

        /// <summary>A fresh world with the wall in edit (look=0,10 aims at it).</summary>
        private static (Host, GameObject) EditWall()
        {
            var host = TestHost.Fresh();
            host.RunLine("look=0,10");
            Press(host, "F8");
            return (host, host.World.Placed["wood_wall"]);
        }

        [Fact]
        public void F7FreezesTheGhostTurnsAndNudgesItAndPlacingUnfreezes()
        {
            var host = TestHost.Fresh();
            // One frame puts the ghost at the aimed point before it is frozen there.
            host.RunLine("");
            Transform ghost = host.Player.m_placementGhost.transform;
            Vector3 frozen = ghost.position;
            host.RunLine("F7");
            Assert.Equal("Freeze Ghost: ON", Last);
            // The look change must not move the frozen ghost; only the wheel turn and the nudge
            // do.
            host.RunLine("look=40,30");
            host.RunLine("wheel=1");
            Press(host, "UpArrow");
            Assert.Equal(7.5f, ghost.eulerAngles.y, 3);
            // The nudge follows the turned heading: 0.125 m rotated by 7.5° is about (0.0163, 0,
            // 0.1239).
            Vector3 moved = frozen + Quaternion.Euler(0f, 7.5f, 0f) * new Vector3(0f, 0f, 0.125f);
            Assert.Equal(moved, ghost.position);

            // Placing uses the frozen pose, and afterwards the freeze is off.
            host.RunLine("Mouse0");
            GameObject placed = Placed("wood_floor").Last();
            Assert.Equal(moved, placed.transform.position);
            Assert.Equal(7.5f, placed.transform.eulerAngles.y, 3);
            Assert.Equal("Freeze Ghost: OFF", Last);
            // On the next frame the ghost follows the aim at look 40,30 again and leaves the
            // nudged spot.
            host.RunLine("");
            Assert.NotEqual(moved, ghost.position);
        }

        [Fact]
        public void F7AgainOrPrecisionOffUnfreezes()
        {
            var host = TestHost.Fresh();
            host.RunLine("");
            // Freezing twice toggles back to OFF.
            Press(host, "F7");
            Press(host, "F7");
            Assert.Equal("Freeze Ghost: OFF", Last);
            // Freezing again and then turning precision mode off with F6 also unfreezes, giving
            // both OFF messages in that order.
            Press(host, "F7");
            host.RunLine("F6");
            var texts = MessageHud.instance.m_messages.Select(m => m.Text).TakeLast(2);
            Assert.Equal(new[] { "Freeze Ghost: OFF", "Precision Mode: OFF" }, texts);
            // The ghost, free again, follows the new aim and ends more than 1 m along x.
            host.RunLine("look=40,30");
            host.RunLine("");
            Assert.True(host.Player.m_placementGhost.transform.position.x > 1f);
        }

        [Fact]
        public void F8NudgeTurnAndInsertLeaveOneWallAtTheNewPoseWithTheOldData()
        {
            var (host, wall) = EditWall();
            Assert.Equal("Editing Wood wall ([Insert] Commit | [Delete] Cancel)", Last);
            // Creator 7 is set on the original to show that the saved copy keeps its data.
            wall.GetComponent<Piece>().SetCreator(7L);
            // UpArrow moves the wall from z 6 to 6.125 along its still unturned heading, and the
            // wheel then turns it 7.5°; the wall itself moves while the ghost is hidden.
            Press(host, "UpArrow");
            Press(host, "wheel=1");
            Assert.Equal(new Vector3(0f, 0f, 6.125f), wall.transform.position);
            Assert.False(host.Player.m_placementGhost.activeSelf);
            // Committing shows the ghost again, destroys the original, which then compares false,
            // and leaves a single wall at the new pose.
            Press(host, "Insert");
            Assert.True(host.Player.m_placementGhost.activeSelf);

            Assert.Equal("Piece edit saved.", Last);
            Assert.False(wall);
            GameObject saved = Assert.Single(Placed("wood_wall"));
            Assert.Equal(new Vector3(0f, 0f, 6.125f), saved.transform.position);
            Assert.Equal(7.5f, saved.transform.eulerAngles.y, 3);
            Assert.Equal(7L, saved.GetComponent<Piece>().GetCreator());
        }

        [Fact]
        public void DeleteCancelsAndPutsTheWallBack()
        {
            var (host, wall) = EditWall();
            // RightArrow and a wheel step move the wall off its start; Delete then puts z 6 and
            // the identity rotation back on the same object, not on a copy.
            Press(host, "RightArrow");
            Press(host, "wheel=1");
            Assert.NotEqual(new Vector3(0f, 0f, 6f), wall.transform.position);
            Press(host, "Delete");

            Assert.Equal("Piece edit canceled.", Last);
            Assert.True(host.Player.m_placementGhost.activeSelf);
            Assert.Equal(new Vector3(0f, 0f, 6f), wall.transform.position);
            Assert.Equal(Quaternion.identity, wall.transform.rotation);
            Assert.Same(wall, Assert.Single(Placed("wood_wall")));
        }

        [Fact]
        public void PaletteSwitchLeavingPlaceModeAndTeleportCancelTheEdit()
        {
            var (host, wall) = EditWall();
            // This second tool's table holds m_pieces[1], the wall's prefab as the refusal test
            // shows, so switching to it cancels the edit even though the wall stays buildable.
            var tool = new ItemDrop.ItemData();
            tool.m_shared.m_buildPieces = new GameObject("OtherTable").AddComponent<PieceTable>();
            tool.m_shared.m_buildPieces.m_pieces.Add(host.World.PieceTable.m_pieces[1]);
            foreach (string leave in new[] { "palette", "equip=none", "teleport" })
            {
                Press(host, "RightArrow");
                Assert.NotEqual(new Vector3(0f, 0f, 6f), wall.transform.position);
                // In the palette case the tool is equipped and one idle frame runs; the other
                // cases run their own command.
                if (leave == "palette") host.Player.EquipItem(tool);
                host.RunLine(leave == "palette" ? "" : leave);
                Assert.Equal("Piece edit canceled.", Last);
                Assert.Equal(new Vector3(0f, 0f, 6f), wall.transform.position);
                // The hammer is equipped again and the wall aimed at, so each pass starts from an
                // open edit.
                host.RunLine("equip=hammer");
                host.RunLine("look=0,10");
                Press(host, "F8");
            }
        }

        [Fact]
        public void F8RefusesWithItsMessage()
        {
            var host = TestHost.Fresh();
            World world = host.World;
            Piece wall = world.Placed["wood_wall"].GetComponent<Piece>();
            // Each call presses F8 and returns the message; every condition is cleared before the
            // next so that each later refusal can be reached.
            string Refusal()
            {
                Press(host, "F8");
                return Last;
            }

            // Pitch 80 aims at no placed piece.
            host.RunLine("look=0,80");
            Assert.Equal("Aim at a placed piece to edit.", Refusal());
            host.RunLine("look=0,10");
            wall.m_canBeRemoved = false;
            Assert.Equal("This piece cannot be edited.", Refusal());
            wall.m_canBeRemoved = true;
            // m_pieces[1] is the wall's prefab; taken out of the table it is missing from the
            // build menu, and it is put back afterwards.
            GameObject prefab = world.PieceTable.m_pieces[1];
            world.PieceTable.m_pieces.Remove(prefab);
            Assert.Equal("'Wood wall' is not in the equipped tool's build menu.", Refusal());
            world.PieceTable.m_pieces.Add(prefab);

            // A Location at the wall's position blocks building; with m_noBuild off a PrivateArea
            // blocks next, and once that is disabled a workbench range of 1 is too short while 20
            // reaches.
            var area = new GameObject("Area");
            area.transform.position = wall.transform.position;
            Location location = area.AddComponent<Location>();
            Assert.Equal("A mystical force prevents building here", Refusal());
            location.m_noBuild = false;
            PrivateArea ward = area.AddComponent<PrivateArea>();
            Assert.Equal("This area is protected by a ward", Refusal());
            ward.m_enabled = false;
            world.Workbench.m_rangeBuild = 1f;
            Assert.Equal("Needs a crafting station in range", Refusal());
            world.Workbench.m_rangeBuild = 20f;

            // A container holding an item cannot be removed; once it is private and the player
            // owns the piece, the in-use flag is what refuses.
            Container chest = wall.gameObject.AddComponent<Container>();
            chest.m_inventory.AddItem(new ItemDrop.ItemData());
            Assert.Equal("Cannot be removed right now", Refusal());
            chest.m_privacy = Container.PrivacySetting.Private;
            wall.SetCreator(host.Player.GetPlayerID());
            chest.m_inUse = true;
            Assert.Equal("Someone is using it", Refusal());
            // No refusal leaves an edit open.
            Assert.Equal(PlacementEditState.Normal, BuildStateManager.EditState);
        }

        [Fact]
        public void AnInvalidPoseShowsRedKeepsTheEditOpenAndTurningValidClearsTheRed()
        {
            var (host, wall) = EditWall();
            // The second wall stands at z 6.375; three nudges of 0.125 take the edited wall from 6
            // onto it, which makes the pose invalid.
            ZNetScene.instance.Spawn("wood_wall", new Vector3(0f, 0f, 6.375f), Quaternion.identity);
            Piece piece = wall.GetComponent<Piece>();
            for (int i = 0; i < 3; i++) Press(host, "UpArrow");
            Assert.Equal(Player.PlacementStatus.Invalid, host.Player.m_placementStatus);
            Assert.True(piece.m_invalidPlacementHighlight);
            Press(host, "Insert");
            Assert.Equal("Invalid placement", Last);
            Assert.Equal(PlacementEditState.InPlaceEdit, BuildStateManager.EditState);

            // One nudge back to 6.25 is valid again, and the wall's colour returns to the edit
            // highlight colour instead of the red.
            Press(host, "DownArrow");
            Assert.Equal(Player.PlacementStatus.Valid, host.Player.m_placementStatus);
            Assert.False(piece.m_invalidPlacementHighlight);
            Assert.True(MaterialMan.instance.TryGetValue(wall, ShaderProps._Color, out Color color));
            Assert.Equal(host.Setting<Color>("Precision Settings", "EditHighlightColor").Value, color);
        }

        [Fact]
        public void WhileEditingPlaceAndRemoveDoNothingAndWearWaitsTillTheEnd()
        {
            var (host, wall) = EditWall();
            int count = ZNetScene.instance.GetInstances().Count;
            // Place and remove clicks neither add nor delete instances while the edit is open.
            Press(host, "Mouse0");
            Press(host, "Mouse1");
            Assert.Equal(count, ZNetScene.instance.GetInstances().Count);

            // A floor floating 5 m up survives 60 frames while the edit is open, and is gone
            // within 60 frames after Delete ends it.
            GameObject floating = ZNetScene.instance.Spawn("wood_floor", new Vector3(0f, 5f, 0f), Quaternion.identity);
            host.RunLine("60x");
            Assert.True(floating);
            Press(host, "Delete");
            host.RunLine("60x");
            Assert.False(floating);
        }

        [Fact]
        public void ContainersAreLockedWhileEditingAndTheSavedCopyIsFree()
        {
            var (host, wall) = EditWall();
            // The edit is cancelled at once and a Container is added to the wall, so the lock can
            // be seen when the wall is edited again.
            Press(host, "Delete");
            Container chest = wall.AddComponent<Container>();
            ZDO zdo = wall.GetComponent<ZNetView>().GetZDO();
            // Opening the edit marks the container in use both on the component and in its ZDO;
            // cancelling clears both.
            Press(host, "F8");
            Assert.True(chest.m_inUse);
            Assert.Equal(1, zdo.GetInt(ZDOVars.s_inUse));
            Press(host, "Delete");
            Assert.False(chest.m_inUse);
            Assert.Equal(0, zdo.GetInt(ZDOVars.s_inUse));

            // F8 pressed during an open edit commits it, and the saved copy's ZDO is not marked in
            // use.
            Press(host, "F8");
            Press(host, "F8");
            Assert.Equal("Piece edit saved.", Last);
            Assert.Equal(0, Placed("wood_wall")[0].GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_inUse));
        }

        [Fact]
        public void ACommitThatCannotCreateTheObjectKeepsTheOriginal()
        {
            var (host, wall) = EditWall();
            // With the ZDO pointing at a prefab hash nothing is known by, the commit cannot create
            // the replacement: the original stays the only wall, and the ZDO count still matches
            // the instance count.
            wall.GetComponent<ZNetView>().GetZDO().SetPrefab("nothing".GetStableHashCode());
            Press(host, "UpArrow");
            Press(host, "Insert");
            Assert.Equal("Could not save piece edit; kept original piece.", Last);
            Assert.Same(wall, Assert.Single(Placed("wood_wall")));
            Assert.Equal(ZNetScene.instance.GetInstances().Count, ZDOMan.instance.Count);
        }

        [Fact]
        public void TheNudgedGhostIsValidatedAgain()
        {
            var host = TestHost.Fresh();
            // Three presses of ] leave a valid ghost; two forward nudges then make it invalid, and
            // the game's own m_placementGhostValid follows.
            Press(host, "]");
            Press(host, "]");
            Press(host, "]");
            Assert.Equal(Player.PlacementStatus.Valid, host.Player.m_placementStatus);
            Press(host, "UpArrow");
            Press(host, "UpArrow");
            Assert.Equal(Player.PlacementStatus.Invalid, host.Player.m_placementStatus);
            Assert.False(host.Player.m_placementGhostValid);
        }

        [Fact]
        public void PlacingOutsideTheActiveZoneIsRefused()
        {
            var host = TestHost.Fresh();
            // With an active area of 0 and the player 29.5 m along z, the click is refused and
            // nothing is spawned.
            ZNetScene.instance.m_activeArea = 0;
            host.Player.transform.position = new Vector3(0f, 0f, 29.5f);
            host.RunLine("");
            int count = ZNetScene.instance.GetInstances().Count;
            host.RunLine("Mouse0");
            Assert.Equal("Outside active world zone", Last);
            Assert.Equal(count, ZNetScene.instance.GetInstances().Count);
        }

        [Fact]
        public void AGhostTheGameHidesStaysShown()
        {
            var host = TestHost.Fresh();
            // Looking up at pitch −40 gives no ray hit, and the ghost still stays active.
            host.RunLine("look=0,-40");
            host.RunLine("");
            Assert.Equal(Player.PlacementStatus.NoRayHits, host.Player.m_placementStatus);
            Assert.True(host.Player.m_placementGhost.activeSelf);
        }
    }
}
