/*
 * Exercises the placement gizmo through the test host. Each test starts from TestHost.Fresh,
 * advances frames with RunLine input lines, changes BepInEx config entries, and then inspects the
 * draw calls recorded in Graphics.Calls. Draws keeps only meshes whose names start with "MBH_", so
 * overlay or other renders never count. The tests index the result in a fixed order: X, Y and Z
 * rings at 0 to 2, then X, Y and Z arrows at 3 to 5. Expected colours are read back through
 * Gizmo<T>, so they follow the configured values.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using QuaraVel.Configuration;
using QuaraVel.Core.Visuals.Gizmo;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class GizmoTests
    {
        /// <summary>
        /// Reads Graphics.Calls as it stands after the last RunLine, which the tests treat as the
        /// last frame's calls. For example, the list is empty right after the controller is
        /// disabled.
        /// </summary>
        private static List<Graphics.DrawCall> Draws() => Graphics.Calls.Where(c => c.mesh.name.StartsWith("MBH_")).ToList();

        /// <summary>
        /// Setting .Value on the returned entry changes the live config that the host reads on
        /// later frames, and sometimes at once.
        /// </summary>
        private static ConfigEntry<T> Gizmo<T>(Host host, string key) => host.Setting<T>("Gizmo Settings", key);

        /// <summary>
        /// Reads the per-call property block rather than the material, so each ring's own tint is
        /// checked.
        /// </summary>
        private static Color Tint(Graphics.DrawCall call) => call.properties.GetColor("_Color");

        /// <summary>
        /// Compares by distance to three decimal places, which tolerates float rounding in matrix
        /// columns and rotated vectors.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(0f, Vector3.Distance(expected, actual), 3);
        }

        [Fact]
        public void ControllerFollowsPrecisionModeStyleAndEnablePrecision()
        {
            var host = TestHost.Fresh();
            var controller = host.Player.GetComponent<GizmoController>();
            Assert.True(controller.enabled);
            // F6 turns precision mode off. The controller stays on the player but disabled, and
            // nothing is drawn.
            host.RunLine("F6");
            Assert.False(controller.enabled);
            Assert.Empty(Draws());
            host.RunLine("");
            host.RunLine("F6");
            Assert.True(controller.enabled);

            // The Disabled style removes the component outright, and SetLocalPlayer does not bring
            // it back. Switching back to Solid re-adds an enabled controller at once, with no
            // frame run in between.
            Gizmo<GizmoStyle>(host, "GizmoRendererStyle").Value = GizmoStyle.Disabled;
            host.RunLine("2x");
            Assert.False(host.Player.TryGetComponent(out GizmoController _));
            Assert.Empty(Draws());
            host.Player.SetLocalPlayer();
            Assert.False(host.Player.TryGetComponent(out GizmoController _));
            Gizmo<GizmoStyle>(host, "GizmoRendererStyle").Value = GizmoStyle.Solid;
            Assert.True(host.Player.GetComponent<GizmoController>().enabled);

            // With EnablePrecision off, the controller is gone after one frame. Turning it back
            // on, the next frame issues all six draws again.
            host.Setting<bool>("General", "EnablePrecision").Value = false;
            host.RunLine("");
            Assert.False(host.Player.TryGetComponent(out GizmoController _));
            host.Setting<bool>("General", "EnablePrecision").Value = true;
            host.RunLine("");
            Assert.Equal(6, Draws().Count);
        }

        [Fact]
        public void DrawsAroundTheGhostOrTheEditedPieceButNotATerrainTool()
        {
            var host = TestHost.Fresh();
            host.RunLine("");
            // Column 3 of each TRS matrix is its translation, so every ring and arrow is centred
            // on the placement ghost.
            Assert.All(Draws(), d => Near(host.Player.m_placementGhost.transform.position, d.matrix.GetColumn(3)));
            // A terrain tool selection, and unequipping the hammer, both leave no gizmo draws.
            host.RunLine("select=raise");
            Assert.Empty(Draws());
            host.RunLine("equip=none");
            Assert.Empty(Draws());

            // Aiming at the placed wall and pressing F8 starts an in-place edit. From then on the
            // gizmo centres on the wall instead of the ghost.
            host.RunLine("equip=hammer look=0,15");
            host.RunLine("F8");
            host.RunLine("");
            Vector3 wall = host.World.Placed["wood_wall"].transform.position;
            Assert.Equal(6, Draws().Count);
            Assert.All(Draws(), d => Near(wall, d.matrix.GetColumn(3)));
            // EnableMod off clears the gizmo on the next frame.
            host.Setting<bool>("General", "EnableMod").Value = false;
            host.RunLine("");
            Assert.Empty(Draws());
        }

        [Fact]
        public void RadiusComesFromTheTargetsSolidColliders()
        {
            var host = TestHost.Fresh();
            List<GameObject> prefabs = host.World.PieceTable.m_pieces;
            // Widening the wall's box collider to 10 and making the roof corner's collider a
            // trigger changes the radius taken from solid colliders. GizmoScale 2 doubles every
            // expected value.
            prefabs[1].GetComponent<BoxCollider>().size = new Vector3(10f, 1f, 1f);
            prefabs[2].GetComponent<BoxCollider>().isTrigger = true;
            Gizmo<float>(host, "GizmoScale").Value = 2f;
            host.RunLine("");
            // The default selection measures 1.425, so ring 0's x scale is 2 × 1.425 = 2.85.
            Assert.Equal(2f * 1.425f, Draws()[0].matrix.lossyScale.x, 3);
            host.RunLine("select=wood_wall");
            // The widened wall measures 6, giving 12.
            Assert.Equal(2f * 6f, Draws()[0].matrix.lossyScale.x, 3);
            host.RunLine("select=wood_roof_corner");
            // With its trigger collider not counted, the roof corner measures 1.8, giving 3.6.
            Assert.Equal(2f * 1.8f, Draws()[0].matrix.lossyScale.x, 3);
        }

        [Fact]
        public void RingsFollowTheRotatorAndHighlightTheActiveAxis()
        {
            var host = TestHost.Fresh();
            // One wheel step turns the ghost's yaw. J then makes pitch the active axis.
            host.RunLine("wheel=1");
            host.RunLine("J");
            List<Graphics.DrawCall> rings = Draws();
            Quaternion yaw = Quaternion.Euler(0f, host.Player.m_placementGhost.transform.eulerAngles.y, 0f);
            // Ring 1 follows the ghost's yaw only: its forward axis matches the yaw-only rotation
            // applied to forward.
            Near(yaw * Vector3.forward, rings[1].matrix.MultiplyVector(Vector3.forward).normalized);
            // The active pitch ring is drawn 1.12 times the size of the idle yaw ring.
            Assert.Equal(1.12f * rings[1].matrix.lossyScale.x, rings[0].matrix.lossyScale.x, 3);
            // The active ring keeps its full configured colour with glossiness 0.225. An idle ring
            // is dimmed to 0.55 of its colour, with glossiness 0.1.
            Color pitch = Gizmo<Color>(host, "GizmoPitchRingColor").Value;
            Color idle = Gizmo<Color>(host, "GizmoYawRingColor").Value * 0.55f;
            Assert.Equal((pitch.r, 0.225f), (Tint(rings[0]).r, rings[0].properties.GetFloat("_Glossiness")));
            Assert.Equal((idle.g, 0.1f), (Tint(rings[1]).g, rings[1].properties.GetFloat("_Glossiness")));

            // With pitch active, another wheel step pitches the piece, so its x Euler angle is no
            // longer zero.
            host.RunLine("wheel=1");
            host.RunLine("");
            Quaternion piece = host.Player.m_placementGhost.transform.rotation;
            Assert.NotEqual(0f, piece.eulerAngles.x);
            // Seen through each matrix's up axis, ring 0 takes yaw and pitch but not roll, ring 1
            // takes yaw alone, and ring 2 takes the full piece rotation.
            Near(Quaternion.Euler(piece.eulerAngles.x, piece.eulerAngles.y, 0f) * Vector3.up, Draws()[0].matrix.MultiplyVector(Vector3.up).normalized);
            Near(yaw * Vector3.up, Draws()[1].matrix.MultiplyVector(Vector3.up).normalized);
            Near(piece * Vector3.up, Draws()[2].matrix.MultiplyVector(Vector3.up).normalized);

            // Alpha0 switches the rotation frame to local. The yaw ring then takes the full piece
            // rotation too.
            host.RunLine("0");
            host.RunLine("");
            Near(piece * Vector3.up, Draws()[1].matrix.MultiplyVector(Vector3.up).normalized);
        }

        [Fact]
        public void ArrowsPointAlongTheNudgeAxesInTheirColours()
        {
            var host = TestHost.Fresh();
            host.RunLine("wheel=1");
            host.RunLine("");
            // Draws()[3] is the X arrow. The arrow mesh points along its forward axis, which must
            // match the ghost's rotated right.
            Graphics.DrawCall right = Draws()[3];
            Assert.NotEqual(0f, host.Player.m_placementGhost.transform.eulerAngles.y);
            Near(host.Player.m_placementGhost.transform.rotation * Vector3.right, right.matrix.MultiplyVector(Vector3.forward).normalized);
            Color color = Gizmo<Color>(host, "GizmoRightArrowColor").Value;
            // The base tint is the configured colour forced opaque, emission is that colour times
            // 0.2, and glossiness is 0.1.
            Assert.Equal(new Color(color.r, color.g, color.b, 1f), Tint(right));
            Assert.Equal(color * 0.2f, right.properties.GetColor("_EmissionColor"));
            Assert.Equal(0.1f, right.properties.GetFloat("_Glossiness"));

            // End switches the nudge frame to world. The X and Y arrows then point along world
            // right and up, whatever the ghost's yaw.
            host.RunLine("End");
            host.RunLine("");
            Near(Vector3.right, Draws()[3].matrix.MultiplyVector(Vector3.forward).normalized);
            Near(Vector3.up, Draws()[4].matrix.MultiplyVector(Vector3.forward).normalized);
        }

        [Fact]
        public void SolidDrawsSixRenderMeshesLitByThePieceShaderOrUnlit()
        {
            var host = TestHost.Fresh();
            host.RunLine("");
            // UpArrow nudges the ghost, so the next frame's matrices differ from this one's.
            host.RunLine("UpArrow");
            List<Graphics.DrawCall> draws = Draws();
            // Solid style issues three rings, then three arrows, in X, Y, Z order, all through the
            // render-mesh path.
            Assert.Equal(new[] { "MBH_SolidRing_X", "MBH_SolidRing_Y", "MBH_SolidRing_Z", "MBH_SolidArrow_X", "MBH_SolidArrow_Y", "MBH_SolidArrow_Z" },
                draws.Select(d => d.mesh.name));
            Assert.All(draws, d => Assert.True(d.renderMesh));
            Assert.Equal((753, 3588, 66, 96), (draws[0].mesh.vertexCount, draws[0].mesh.GetIndices(0).Length, draws[3].mesh.vertexCount, draws[3].mesh.GetIndices(0).Length));
            Material lit = draws[0].material;
            // The lit material uses the world's piece shader, with rain, snow and value-noise
            // parameters set to zero.
            Assert.Same(host.World.PieceShader, lit.shader);
            Assert.Equal((0f, 0f, 0f), (lit.GetFloat("_AddRain"), lit.GetFloat("_AddSnow"), lit.GetFloat("_ValueNoise")));
            // Object motion vectors need the previous transform. The following frame therefore
            // carries this frame's matrix as previousMatrix.
            Assert.Equal(MotionVectorGenerationMode.Object, draws[0].motionVectorMode);
            host.RunLine("");
            Assert.Equal(draws[0].matrix, Draws()[0].previousMatrix);
            Assert.NotEqual(draws[0].matrix, Draws()[0].matrix);

            // With lighting off, the unlit material switches shader, queue and cull. The idle
            // pitch ring's red becomes 0.55 × 0.75 of the configured red.
            Gizmo<bool>(host, "EnableGizmoLighting").Value = false;
            host.RunLine("");
            Material unlit = Draws()[0].material;
            Assert.Equal(("Hidden/Internal-Colored", 3101, 2f), (unlit.shader.name, unlit.renderQueue, unlit.GetFloat("_Cull")));
            Color pitch = Gizmo<Color>(host, "GizmoPitchRingColor").Value;
            Assert.Equal(pitch.r * 0.55f * 0.75f, Tint(Draws()[0]).r, 3);
        }

        [Fact]
        public void SolidWithoutThePieceShaderDrawsNothingAndWarnsOnce()
        {
            var host = TestHost.Fresh();
            // Destroying the piece shader before the first frame leaves Solid without a lit
            // material.
            Object.DestroyImmediate(host.World.PieceShader);
            var warnings = new List<object>();
            // Collects warnings from every ManualLogSource. The handler is detached right after
            // the run, so other tests are unaffected.
            void Log(ManualLogSource source, LogLevel level, object data)
            {
                if (level == LogLevel.Warning) warnings.Add(data);
            }

            ManualLogSource.Logged += Log;
            host.RunLine("2x");
            ManualLogSource.Logged -= Log;
            Assert.Empty(Draws());
            // Two frames yield exactly one warning: the failure is reported once, not on every
            // frame.
            Assert.Contains("'Custom/Piece' did not load", Assert.Single(warnings).ToString());
        }

        [Fact]
        public void WireframeDrawsSixLineMeshesAndAStyleChangeAppliesAtOnce()
        {
            var host = TestHost.Fresh();
            // Wireframe issues six line-topology meshes without the render-mesh path, using
            // Sprites/Default at queue 3101.
            Gizmo<GizmoStyle>(host, "GizmoRendererStyle").Value = GizmoStyle.ProceduralWireframe;
            host.RunLine("");
            List<Graphics.DrawCall> draws = Draws();
            Assert.Equal(6, draws.Count);
            Assert.All(draws, d => Assert.False(d.renderMesh));
            Assert.All(draws, d => Assert.Equal(MeshTopology.Lines, d.mesh.GetTopology(0)));
            Assert.Equal((91, 182, 7, 18), (draws[0].mesh.vertexCount, draws[0].mesh.GetIndices(0).Length, draws[3].mesh.vertexCount, draws[3].mesh.GetIndices(0).Length));
            Assert.Equal(("Sprites/Default", 3101), (draws[0].material.shader.name, draws[0].material.renderQueue));
            // In wireframe, the idle pitch ring's alpha is 0.45 of its configured alpha and the
            // active yaw ring's is 0.95.
            Assert.Equal(Gizmo<Color>(host, "GizmoPitchRingColor").Value.a * 0.45f, Tint(draws[0]).a, 3);
            Assert.Equal(Gizmo<Color>(host, "GizmoYawRingColor").Value.a * 0.95f, Tint(draws[1]).a, 3);
            // The arrow-to-active-ring scale ratio is 1.35 / 1.12, about 1.205.
            Assert.Equal(1.35f / 1.12f, draws[3].matrix.lossyScale.x / draws[1].matrix.lossyScale.x, 3);

            // Changing the style back to Solid applies on the very next frame.
            Gizmo<GizmoStyle>(host, "GizmoRendererStyle").Value = GizmoStyle.Solid;
            host.RunLine("");
            Assert.All(Draws(), d => Assert.True(d.renderMesh));
        }
    }
}
