/*
 * Drives grid snapping and the grid overlay through the test host. Input lines toggle snap (Y),
 * the overlay (U), the local anchor (I), the surface mode (O) and the grid size (P), and change
 * aim with look=. Each test then checks the ghost position, the newest MessageHud text, or the one
 * overlay draw call. Grid settings are changed live through Grid<T>, and most take effect on the
 * next frame without another key press.
 */
using System.Linq;
using QuaraVel.Core.Visuals.Grid;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class GridTests
    {
        private static Vector3 Ghost(Host host) => host.Player.m_placementGhost.transform.position;

        /// <summary>
        /// Toggles report their new state here, so the newest message shows what a key press did.
        /// </summary>
        private static string Message() => MessageHud.instance.m_messages.Last().Text;

        /// <summary>
        /// Assert.Single fails both when the overlay was not drawn and when it was drawn more than
        /// once in the frame.
        /// </summary>
        private static Graphics.DrawCall Grid() => Assert.Single(Graphics.Calls, c => c.mesh.name == "RENTERIA_GridOverlayMesh");

        private static BepInEx.Configuration.ConfigEntry<T> Grid<T>(Host host, string key) => host.Setting<T>("Grid Settings", key);

        private static void Lines(Host host, params string[] lines)
        {
            // Each line is run as its own frame, in order.
            foreach (string line in lines) host.RunLine(line);
        }

        [Fact]
        public void SnapPutsTheGhostOnWholeMetresAfterATurn()
        {
            var host = TestHost.Fresh();
            // This aim leaves the ghost off whole metres on z, so that the snapped result below is
            // a real change.
            Lines(host, "look=37,30", "");
            Assert.NotEqual(0f, Ghost(host).z % 1f, 2);

            // Y turns snapping on. After the next frame, x and z sit on whole metres (2 and 3). y
            // stays at the ground height of about 0.2, because vertical snapping is not enabled
            // here.
            Lines(host, "Y", "");
            Assert.Equal("Grid Snap: ON", Message());
            Vector3 at = Ghost(host);
            Assert.Equal(new Vector3(2f, 0f, 3f), new Vector3(at.x, 0f, at.z));
            Assert.Equal(0.2f, at.y, 1);
        }

        [Fact]
        public void VerticalSnapSkipsGroundAndFurniturePieces()
        {
            var host = TestHost.Fresh();
            Grid<bool>(host, "SnapVerticalToGrid").Value = true;
            // Marks the wall prefab as Furniture, so it should be exempt from vertical snapping.
            host.World.PieceTable.m_pieces[1].GetComponent<Piece>().m_category = Piece.PieceCategory.Furniture;
            Lines(host, "Y look=37,30", "");
            // The default floor is snapped on all three axes, y included, and lands at (2, 0, 3).
            Assert.Equal(new Vector3(2f, 0f, 3f), Ghost(host));

            // A terrain tool, and the wall now in the Furniture category, keep the unsnapped
            // height of about 0.2.
            Lines(host, "select=raise", "");
            Assert.Equal(0.2f, Ghost(host).y, 1);
            Lines(host, "select=wood_wall", "");
            Assert.Equal(0.2f, Ghost(host).y, 1);
        }

        [Fact]
        public void SnapPointLandsOnTheGridInsteadOfThePivot()
        {
            var host = TestHost.Fresh();
            // Adds a _snappoint child at local (0.3, 0, 0.4) to the floor prefab. Choosing manual
            // snap point 0 makes that point, not the pivot, land on the grid. With the ghost
            // unrotated, (-0.3, 0, 3.6) plus the offset gives (0, 0, 4).
            var point = new GameObject("_snappoint");
            point.transform.SetParent(host.World.PieceTable.m_pieces[0].transform, false);
            point.transform.localPosition = new Vector3(0.3f, 0f, 0.4f);
            Lines(host, "select=wood_floor", "Y");
            host.Player.m_manualSnapPoint = 0;
            host.RunLine("");
            Assert.Equal(new Vector3(-0.3f, 0f, 3.6f), Ghost(host));
        }

        [Fact]
        public void FrozenGhostEditedPieceAndNudgesStayOnTheGrid()
        {
            var host = TestHost.Fresh();
            // Snap on, P doubles the grid to 2 m, and UpArrow nudges along z. The ghost ends at
            // (0, 0, 6), a point on the 2 m grid.
            Lines(host, "Y", "P", "", "UpArrow", "");
            Assert.Equal(new Vector3(0f, 0f, 6f), Ghost(host));
            // F7 freezes the ghost. Looking away and nudging right still leaves it on the grid, at
            // x = 2.
            Lines(host, "F7", "look=30,30", "RightArrow", "");
            Assert.Equal(new Vector3(2f, 0f, 6f), Ghost(host));

            // F7 unfreezes the ghost, and two more P presses take the size from 2 to 4 to 0.5 m.
            // The wall, moved off-grid to (0.3, 0, 6.4), snaps to (0.5, 0, 6.5) when F8 starts its
            // edit.
            Lines(host, "F7", "P", "", "P", "", "look=0,15");
            Transform wall = host.World.Placed["wood_wall"].transform;
            wall.position = new Vector3(0.3f, 0f, 6.4f);
            Lines(host, "F8", "");
            Assert.Equal(new Vector3(0.5f, 0f, 6.5f), wall.position);
            // A nudge moves the edited wall one 0.5 m step, from x 0.5 to 0.
            Lines(host, "LeftArrow", "");
            Assert.Equal(new Vector3(0f, 0f, 6.5f), wall.position);
        }

        [Fact]
        public void GridSizeCyclesAndFollowsTheDefaultSetting()
        {
            var host = TestHost.Fresh();
            // Each P press advances the size from 1 m through 2, 4 and 0.5 and back to 1,
            // announced as a Grid Size message.
            host.RunLine("U");
            foreach (string size in new[] { "2.0", "4.0", "0.5", "1.0" })
            {
                Lines(host, "P", "");
                Assert.Equal($"Grid Size: {size}m", Message());
            }

            // The new default applies without pressing P. After snapping, the ghost's z lands on
            // 3.5, and the overlay mesh is rebuilt finer, with 10236 vertices.
            Grid<float>(host, "DefaultGridSize").Value = 0.5f;
            Lines(host, "Y", "");
            Assert.Equal(3.5f, Ghost(host).z, 3);
            Assert.Equal(10236, Grid().mesh.vertexCount);
        }

        [Fact]
        public void LocalGridAnchorsToTheAimedWallAndReleases()
        {
            var host = TestHost.Fresh();
            host.RunLine("I");
            Assert.Equal("Aim at a placed piece to anchor Local Grid.", Message());

            Transform wall = host.World.Placed["wood_wall"].transform;
            // Turning the wall 30° makes its local grid differ from the world grid.
            wall.rotation = Quaternion.Euler(0f, 30f, 0f);
            Lines(host, "look=0,15", "I");
            Assert.Equal("Local Grid anchored to Wood wall", Message());
            // Expressed in the wall's frame, the snapped ghost's x and z are whole metres, while
            // its world x is not.
            Lines(host, "Y look=20,30", "", "U", "");
            Vector3 local = Quaternion.Inverse(wall.rotation) * (Ghost(host) - wall.position);
            Assert.Equal(Mathf.Round(local.x), local.x, 3);
            Assert.Equal(Mathf.Round(local.z), local.z, 3);
            Assert.NotEqual(Mathf.Round(Ghost(host).x), Ghost(host).x, 2);
            // The overlay's vertex colours are compared with the configured colour converted to
            // linear. Both sides have alpha forced to 255: the expected side via new Color(r, g,
            // b), the actual side via Opaque.
            Color local32 = Grid<Color>(host, "LocalGridColor").Value.linear;
            Assert.Equal((Color32)new Color(local32.r, local32.g, local32.b), Opaque(Grid().mesh.colors32[0]));

            host.RunLine("I");
            Assert.Equal("Grid Frame: World", Message());
            host.RunLine("");
            Color world = Grid<Color>(host, "WorldGridColor").Value.linear;
            Assert.Equal((Color32)new Color(world.r, world.g, world.b), Opaque(Grid().mesh.colors32[0]));
        }

        private static Color32 Opaque(Color32 color) => new Color32(color.r, color.g, color.b, 255);

        [Fact]
        public void OverlayToggleDrawsOneRibbonMeshAFrameOnTheSlope()
        {
            var host = TestHost.Fresh();
            host.RunLine("U");
            Assert.Equal("Grid Overlay: ON", Message());
            Graphics.DrawCall call = Grid();
            // The overlay is a single triangle ribbon mesh with an identity matrix, so its
            // vertices are in world space.
            Assert.Equal((2652, 7632, MeshTopology.Triangles), (call.mesh.vertexCount, call.mesh.GetIndices(0).Length, call.mesh.GetTopology(0)));
            Assert.Equal(Matrix4x4.identity, call.matrix);
            Assert.Equal(("Sprites/Default", 3100), (call.material.shader.name, call.material.renderQueue));
            // Every vertex rides 0.25 above the fixture's sloped ground, whose height at x is x ×
            // World.Slope.
            Assert.All(call.mesh.vertices, v => Assert.Equal(v.x * World.Slope + 0.25f, v.y, 0.001f));

            host.RunLine("");
            // A frame with no change reuses the same Mesh object instead of building a new one.
            Assert.Same(call.mesh, Grid().mesh);
            host.RunLine("U");
            Assert.Equal("Grid Overlay: OFF", Message());
            // The second U turns the overlay off, and that mesh is no longer drawn.
            Assert.DoesNotContain(Graphics.Calls, c => c.mesh == call.mesh);
        }

        [Fact]
        public void StyleWidthsAndRadiusRebuildTheMesh()
        {
            var host = TestHost.Fresh();
            host.RunLine("U");
            // After the next frame, the first two vertices of the ribbon mesh are 0.1 apart,
            // matching the new minor width.
            Grid<float>(host, "RibbonGridMinorWidth").Value = 0.1f;
            host.RunLine("");
            Vector3[] v = Grid().mesh.vertices;
            Assert.Equal(0.1f, Vector3.Distance(v[0], v[1]), 2);

            // The wireframe style rebuilds the overlay as line topology, with fewer vertices than
            // the ribbon.
            Grid<Configuration.GridStyle>(host, "GridOverlayStyle").Value = Configuration.GridStyle.Wireframe;
            host.RunLine("");
            Assert.Equal((1326, 2544, MeshTopology.Lines), (Grid().mesh.vertexCount, Grid().mesh.GetIndices(0).Length, Grid().mesh.GetTopology(0)));

            // A radius of 4 rebuilds the mesh with 118 points. Every point with non-zero alpha
            // lies within 4 m of the origin on the ground plane, while fully transparent points
            // are not checked.
            Grid<float>(host, "GridOverlayRadius").Value = 4f;
            host.RunLine("");
            Vector3[] points = Grid().mesh.vertices;
            Color32[] colors = Grid().mesh.colors32;
            Assert.Equal(118, points.Length);
            Assert.All(points.Where((p, i) => colors[i].a > 0), p => Assert.True(new Vector2(p.x, p.z).magnitude < 4f));
        }

        [Fact]
        public void OverlayFollowsTheFocusCellAndTheBuildCamera()
        {
            var host = TestHost.Fresh();
            // Overlay on and flat surface. The mesh centre follows the player's x rounded to the
            // nearest metre: 0.4 gives 0, and 0.6 gives 1.
            Lines(host, "U O", "");
            host.Player.transform.position = new Vector3(0.4f, 0f, 0f);
            host.RunLine("");
            Assert.Equal(0f, Grid().mesh.bounds.center.x, 1);
            host.Player.transform.position = new Vector3(0.6f, 0f, 0f);
            host.RunLine("");
            Assert.Equal(1f, Grid().mesh.bounds.center.x, 1);

            // B switches to the build camera. The overlay then centres on the camera, at z = -3,
            // instead of the player.
            Lines(host, "B", "");
            Assert.Equal(-3f, Mathf.Round(GameCamera.instance.transform.position.z));
            Assert.Equal(-3f, Grid().mesh.bounds.center.z, 1);
        }

        [Fact]
        public void SurfaceToggleFlattensTheOverlayAtItsFrameHeight()
        {
            var host = TestHost.Fresh();
            // Flat mode gives 1352 vertices, all at local height 0.15, placed by a matrix at the
            // player's height.
            Lines(host, "U", "O");
            Assert.Equal("Grid Surface: Flat", Message());
            Graphics.DrawCall call = Grid();
            Assert.Equal(1352, call.mesh.vertexCount);
            Assert.All(call.mesh.vertices, v => Assert.Equal(0.15f, v.y, 4));
            Assert.Equal(Matrix4x4.TRS(new Vector3(0f, host.Player.transform.position.y, 0f), Quaternion.identity, Vector3.one), call.matrix);

            // Anchored to the wall, the flat overlay lies at local height 0, and its matrix is the
            // wall's position and rotation.
            Lines(host, "look=0,15", "I", "");
            Transform wall = host.World.Placed["wood_wall"].transform;
            Assert.All(Grid().mesh.vertices, v => Assert.Equal(0f, v.y, 4));
            Assert.Equal(Matrix4x4.TRS(wall.position, wall.rotation, Vector3.one), Grid().matrix);

            // A second O returns to following the terrain.
            host.RunLine("O");
            Assert.Equal("Grid Surface: Terrain", Message());
        }

        [Fact]
        public void TerrainRebuildNearTheFocusRebuildsTheOverlay()
        {
            var host = TestHost.Fresh();
            host.RunLine("U");
            Heightmap ground = Heightmap.GetAllHeightmaps().First(h => h.transform.position == Vector3.zero);
            // Editing m_heights alone does not rebuild the overlay: the top stays at 1.65 until a
            // collision rebuild is reported.
            for (int i = 0; i < ground.m_heights.Count; i++) ground.m_heights[i] += 1f;
            host.RunLine("");
            Assert.Equal(1.65f, Grid().mesh.bounds.max.y, 3);

            // A rebuild from a heightmap flagged as distant LOD, or from the one 64 m away, leaves
            // the overlay unchanged.
            ground.m_isDistantLod = true;
            ground.RebuildCollisionMesh();
            Heightmap.GetAllHeightmaps().First(h => h.transform.position == new Vector3(64f, 0f, 0f)).RebuildCollisionMesh();
            host.RunLine("");
            Assert.Equal(1.65f, Grid().mesh.bounds.max.y, 3);

            // A rebuild of the non-LOD heightmap at the origin picks up the +1 m, taking the top
            // from 1.65 to 2.65.
            ground.m_isDistantLod = false;
            ground.RebuildCollisionMesh();
            host.RunLine("");
            Assert.Equal(2.65f, Grid().mesh.bounds.max.y, 3);

            // A distant LOD heightmap over the same zone is not sampled when the overlay rebuilds.
            new GameObject("distant_lod").AddComponent<Heightmap>().m_isDistantLod = true;
            host.RunLine("");
            Assert.Equal(2.65f, Grid().mesh.bounds.max.y, 3);
        }

        [Fact]
        public void OverlayHidesOutOfPlaceModeAndGoesWithEnableGrid()
        {
            var host = TestHost.Fresh();
            // Unequipping the hammer leaves no draws at all. Re-equipping it brings the overlay
            // back, which Grid() asserts.
            Lines(host, "U", "equip=none");
            Assert.Empty(Graphics.Calls);
            host.RunLine("equip=hammer");
            Grid();

            // After the F10 reset frame, no grid mesh is drawn.
            Lines(host, "F10", "");
            Assert.DoesNotContain(Graphics.Calls, c => c.mesh.name.Contains("Grid"));
            // Once EnableGrid is off, the overlay renderer is gone, and U neither adds it back nor
            // draws.
            host.RunLine("U");
            host.Setting<bool>("General", "EnableGrid").Value = false;
            host.RunLine("U");
            Assert.False(host.Player.TryGetComponent(out GridOverlayRenderer _));
            Assert.DoesNotContain(Graphics.Calls, c => c.mesh.name.Contains("Grid"));
        }
    }
}
