/*
 * Drives the build camera through a TestHost world one input line at a time, then checks the
 * camera transform, the player, the settings and the HUD messages. Most tests start from Flying,
 * which presses B to start the flight. A line such as "10x W" runs ten frames holding W, and an
 * empty line runs a single frame. The distances asserted assume 1/30 s per frame: ten frames at 10
 * m/s give 10/3 m. Settings are changed through host.Setting by section and key, and the spotlight
 * test shows they take effect on the next frame, not at once.
 */
using System.Linq;
using QuaraVel.Core.State;
using QuaraVel.Example;
using UnityEngine;
using Xunit;

namespace QuaraVel.Tests
{
    public class BuildCameraTests
    {
        /// <summary>
        /// Read through GameCamera.instance each time, so every property sees the camera of the
        /// world the current test built.
        /// </summary>
        private static Transform Cam => GameCamera.instance.transform;

        /// <summary>
        /// Searches inactive children too; once the flight has ended this gives null, which the
        /// end-of-flight test uses to show the rig was removed.
        /// </summary>
        private static Light Spot => Cam.GetComponentInChildren<Light>(true);

        /// <summary>
        /// The demister's force field sits under the camera and starts inactive, so inactive
        /// children are searched as well.
        /// </summary>
        private static ParticleSystemForceField Field => Cam.GetComponentInChildren<ParticleSystemForceField>(true);

        /// <summary>
        /// Counts wood in the player's inventory by its item key; the single drop in the fresh
        /// world gives 5 when it is picked up.
        /// </summary>
        private static int Wood(Host host) => host.Player.m_inventory.CountItems("$item_wood");

        /// <summary>
        /// Joins every HUD message so a test can look for a text anywhere in the history, not only
        /// in the last one.
        /// </summary>
        private static string Messages => string.Join("|", MessageHud.instance.m_messages.Select(m => m.Text));

        /// <summary>A fresh world with the build camera just started (B).</summary>
        private static Host Flying()
        {
            var host = TestHost.Fresh();
            host.RunLine("B");
            return host;
        }

        /// <summary>Levels the camera, turned by yaw degrees (mouse x 1 = 3 degrees by default).</summary>
        private static void Level(Host host, float yaw)
        {
            // Mouse y 10 at 3° per unit brings the flight's starting 30° pitch down to 0, and
            // yaw/3 units give the requested yaw; for 180° that is 60 units.
            host.RunLine($"mouse={yaw / 3f},10");
            // Fifteen idle frames let the turn settle before the test moves the camera.
            host.RunLine("15x");
        }

        [Fact]
        public void BTogglesTheBuildCameraAndSkipsTheNativeUpdate()
        {
            var host = TestHost.Fresh();
            // Recorded before B so the asserts can show that the flight starts exactly where the
            // native camera was.
            Vector3 native = Cam.position;
            host.RunLine("B");
            Assert.True(BuildStateManager.IsBuildCameraActive);
            // A look input during the flight must not reach the native update: the position stays
            // put and the pitch keeps the flight's starting 30°.
            host.RunLine("look=90,0");
            Assert.Equal(native, Cam.position);
            Assert.Equal(30f, Cam.eulerAngles.x, 2);

            // After leaving the flight, the native camera shows the 90° yaw that was given during
            // the flight.
            host.RunLine("B");
            Assert.False(BuildStateManager.IsBuildCameraActive);
            Assert.Equal(90f, Cam.eulerAngles.y, 2);

            // With the feature switched off, B is ignored and the flight never starts.
            host.Setting<bool>("General", "EnableBuildCamera").Value = false;
            host.RunLine("B");
            Assert.False(BuildStateManager.IsBuildCameraActive);
        }

        [Fact]
        public void FlightStartsFromTheCameraPose()
        {
            var host = TestHost.Fresh();
            // Gives the native camera yaw 20 and pitch −20 (looking up) before the flight starts.
            host.RunLine("look=20,-20");
            Vector3 native = Cam.position;
            host.RunLine("B");
            // Five frames with no input must neither move the camera nor turn it away from the
            // pose it copied.
            host.RunLine("5x");
            Assert.Equal(native, Cam.position);
            // 340 is read as -20 (looking up), not clamped to 89.
            Assert.Equal(340f, Cam.eulerAngles.x, 2);
            Assert.Equal(20f, Cam.eulerAngles.y, 2);

            // Looking up, the native camera keeps clear of the ground, so the flight moves as from the default look.
            host.RunLine("B");
            host.RunLine("look=0,-30");
            host.RunLine("B");
            Vector3 start = Cam.position;
            // Ten frames of W, then thirty frames to coast, cover the same 10/3 m as in the W
            // test, so this starting pose does not hinder movement.
            host.RunLine("10x W");
            host.RunLine("30x");
            Assert.Equal(10f / 3f, Vector3.Distance(start, Cam.position), 1);
        }

        [Fact]
        public void FlightStartsAtTheEyeWhenTheCameraIsAtZeroOrFarAway()
        {
            var host = TestHost.Fresh();
            // With the camera at the origin, the flight starts at the player's eye instead of at
            // the camera.
            Cam.position = Vector3.zero;
            host.RunLine("B");
            Assert.Equal(host.Player.m_eye.position, Cam.position);

            host = TestHost.Fresh();
            // A camera 26 m above the player also makes the flight start at the eye.
            Cam.position = new Vector3(0f, 26f, 0f);
            host.RunLine("B");
            Assert.Equal(host.Player.m_eye.position, Cam.position);
        }

        [Fact]
        public void WMovesTheCameraAlongTheViewAtMoveSpeedWhileThePlayerStays()
        {
            var host = Flying();
            Vector3 start = Cam.position;
            // Captured before moving, so the direction of travel can be compared with the view.
            Vector3 forward = Cam.forward;
            host.RunLine("10x W");
            // Smoothed: 10 frames at 10 m/s cover less than 10/3 m, and the camera coasts to it.
            float moved = Vector3.Distance(start, Cam.position);
            Assert.InRange(moved, 1.5f, 3f);
            host.RunLine("30x");
            Assert.Equal(10f / 3f, Vector3.Distance(start, Cam.position), 1);
            // An angle under 0.1° means travel follows the full view direction, the 30° downward
            // pitch included.
            Assert.True(Vector3.Angle(forward, Cam.position - start) < 0.1f);
            Assert.Equal(Vector3.zero, host.Player.transform.position);

            start = Cam.position;
            // Space climbs straight up, and LeftShift raises the speed: 25/3 m in ten frames at
            // 1/30 s is 25 m/s, 2.5 times the default 10 m/s.
            host.RunLine("10x Space LeftShift");
            host.RunLine("30x");
            Assert.True(Vector3.Distance(start + Vector3.up * 25f / 3f, Cam.position) < 0.01f);

            // A speed of 20 m/s with almost no smoothing tests the downward LeftControl move:
            // three frames at 1/30 s can cover at most 20 × 3/30 = 2 m.
            host.Setting<float>("Build Camera", "BuildCameraMoveSpeed").Value = 20f;
            host.Setting<float>("Build Camera", "BuildCameraSmoothTime").Value = 0.01f;
            start = Cam.position;
            host.RunLine("3x LeftControl");
            // With the 0.02 s floor the camera is nearly at full speed after three frames.
            Assert.InRange(start.y - Cam.position.y, 1.6f, 2f);
        }

        [Fact]
        public void MouseAndRightStickTurnTheCamera()
        {
            var host = Flying();
            // At the default 3° per unit, 30 units of mouse x give the 90° yaw asserted after ten
            // more frames.
            host.RunLine("mouse=30,0");
            host.RunLine("10x");
            Assert.Equal(90f, Cam.eulerAngles.y, 2);
            // −400 units would tip the pitch far past straight down; it is clamped at 89°.
            host.RunLine("mouse=0,-400");
            host.RunLine("10x");
            Assert.Equal(89f, Cam.eulerAngles.x, 2);

            // Sensitivity 1 halves the turn: the same 30 units now add 45°, taking the yaw from
            // 90° to 135°.
            host.Setting<float>("Build Camera", "BuildCameraLookSensitivity").Value = 1f;
            host.RunLine("mouse=30,0");
            host.RunLine("10x");
            Assert.Equal(135f, Cam.eulerAngles.y, 2);

            // Ten frames of full right stick add 110/3°, which is 110° per second at 1/30 s a
            // frame with sensitivity 1.
            host.RunLine("10x rstick=1,0");
            host.RunLine("10x");
            Assert.Equal(135f + 110f / 3f, Cam.eulerAngles.y, 2);
            // While JoyRotate is held the stick belongs to piece rotation.
            host.RunLine("10x rstick=1,0 JoyLBumper");
            host.RunLine("10x");
            Assert.Equal(135f + 110f / 3f, Cam.eulerAngles.y, 2);
        }

        [Fact]
        public void GamepadMovesWithTheLeftStickAndALongCrouchHold()
        {
            var host = Flying();
            Vector3 start = Cam.position;
            // Half the stick to the right at 10 m/s for ten frames gives 0.5 × 10 × 10/30 = 5/3 m
            // along +x, the facing being yaw 0.
            host.RunLine("10x lstick=0.5,0");
            host.RunLine("30x");
            Assert.True(Vector3.Distance(start + Vector3.right * 5f / 3f, Cam.position) < 0.01f);

            start = Cam.position;
            // Holding the crouch button JoyRStick for nine frames is not yet a long hold, so the
            // camera has not moved; after 20 more frames it has sunk over 1 m.
            host.RunLine("9x JoyRStick");
            Assert.Equal(start, Cam.position);
            host.RunLine("20x JoyRStick");
            Assert.True(Cam.position.y < start.y - 1f);
        }

        [Fact]
        public void OpenMenuStopsCameraInput()
        {
            var host = Flying();
            // Five frames of W leave the camera still moving, so there is speed left to coast on
            // when the radial menu opens.
            host.RunLine("5x W");
            host.RunLine("F4");
            Assert.True(Hud.InRadial());
            Vector3 at = Cam.position;
            // With the radial menu open, keys and mouse are ignored: the yaw stays 0 and the
            // camera only coasts out its remaining speed, somewhere between 0.05 and 1.5 m.
            host.RunLine("20x W Space mouse=20,20");
            Assert.Equal(0f, Cam.eulerAngles.y, 2);
            Vector3 coast = Cam.position;
            Assert.InRange(Vector3.Distance(at, coast), 0.05f, 1.5f);
            // Once the coast is spent, further input moves the camera by less than 1 cm.
            host.RunLine("5x W Space");
            Assert.True(Vector3.Distance(coast, Cam.position) < 0.01f);
        }

        [Fact]
        public void CameraStaysWithinTheTetherRadius()
        {
            var host = Flying();
            host.Setting<float>("Build Camera", "BuildCameraTetherRadius").Value = 10f;
            // Facing back along −z, thirty frames at 25 m/s would cover 25 m; the 10 m tether
            // stops the camera exactly 10 m from the player and behind z −9.
            Level(host, 180f);
            host.RunLine("30x W LeftShift");
            Assert.Equal(10f, Vector3.Distance(Cam.position, host.Player.transform.position), 3);
            Assert.True(Cam.position.z < -9f);
        }

        [Fact]
        public void CameraStopsAtThePiecesAndTerrain()
        {
            var host = Flying();
            Level(host, 0f);
            // The camera sinks with LeftControl until the ground stops it, then settles 0.5 to 1.5
            // m up.
            host.RunLine("8x LeftControl");
            host.RunLine("20x");
            float y = Cam.position.y;
            Assert.InRange(y, 0.5f, 1.5f);
            // Flying level along +z into the wall; because the height does not change, the stop
            // must come from the wall and not from the ground.
            host.RunLine("50x W");
            host.RunLine("10x");
            // The wall's face is at z 5.875; the 0.35 m sphere stops in front of it.
            Assert.InRange(Cam.position.z, 5.45f, 5.875f - 0.35f);
            Assert.Equal(y, Cam.position.y, 2);

            // With piece collision turned off, the camera passes through the wall to beyond z 7.
            host.Setting<bool>("Build Camera", "BuildCameraIgnoreCollision").Value = true;
            host.RunLine("20x W");
            Assert.True(Cam.position.z > 7f);
            host.RunLine("60x LeftControl");
            // Terrain still counts: the sphere slides down the slope, staying above the ground.
            Assert.InRange(Cam.position.y - World.GroundHeight(Cam.position.x), 0.35f, 0.5f);
            Assert.True(Cam.position.x < -0.5f);
        }

        [Fact]
        public void PlayerTakesNoInputWhileTheCameraFlies()
        {
            var host = Flying();
            // During the flight the player controller refuses input, so W leaves the player at the
            // origin.
            Assert.False(PlayerController.TakeInput());
            host.RunLine("10x W");
            Assert.Equal(Vector3.zero, host.Player.transform.position);

            // Switching the whole mod off ends the flight on the next frame, and W then walks the
            // player forward more than 1 m.
            host.Setting<bool>("General", "EnableMod").Value = false;
            host.RunLine("");
            Assert.True(PlayerController.TakeInput());
            host.RunLine("10x W");
            Assert.True(host.Player.transform.position.z > 1f);
        }

        [Fact]
        public void NearClipIsTheMinimumWhileFlying()
        {
            var host = TestHost.Fresh();
            Camera camera = GameCamera.instance.m_camera;
            // 0.2 is the native near plane in the fresh world; the flight uses GameCamera's
            // minimum, and leaving the flight restores 0.2.
            Assert.Equal(0.2f, camera.nearClipPlane, 3);
            host.RunLine("B");
            Assert.Equal(GameCamera.instance.m_nearClipPlaneMin, camera.nearClipPlane);
            host.RunLine("");
            host.RunLine("B");
            Assert.Equal(0.2f, camera.nearClipPlane, 3);
        }

        [Fact]
        public void ZoomIsLockedDuringAnEdit()
        {
            var host = TestHost.Fresh();
            // Pitch 12 aims at the wall, so F8 can open an edit on it.
            host.RunLine("look=0,12");
            host.RunLine("F8");
            Assert.Equal(PlacementEditState.InPlaceEdit, BuildStateManager.EditState);
            // The wheel zooms the native camera when no ghost is shown; the edit hides it.
            Vector3 camera = GameCamera.instance.transform.position;
            // During the edit a wheel step changes neither the distance of 4, nor the zoom
            // sensitivity of 10, nor the camera position.
            host.RunLine("wheel=1");
            Assert.False(host.Player.m_placementGhost.activeSelf);
            Assert.Equal(4f, GameCamera.instance.m_distance);
            Assert.Equal(camera, GameCamera.instance.transform.position);
            Assert.Equal(10f, GameCamera.instance.m_zoomSens);

            // After Delete ends the edit and the ghost is hidden by hand, the same wheel step
            // zooms the distance from 4 to 3.
            host.RunLine("Delete");
            host.RunLine("look=0,-60");
            host.Player.m_placementGhost.SetActive(false);
            host.RunLine("wheel=1");
            Assert.Equal(3f, GameCamera.instance.m_distance);
        }

        [Fact]
        public void CameraEndsOnDeathTeleportLeavingPlaceModeOrModOff()
        {
            // Each way out is tried in a fresh flight: death, teleport, unequipping the tool, and
            // switching off EnableMod or EnableGrid in the General section.
            foreach (string end in new[] { "die", "teleport", "equip=none", "EnableMod", "EnableGrid" })
            {
                var host = Flying();
                host.RunLine("5x W");
                if (end.StartsWith("Enable"))
                {
                    host.Setting<bool>("General", end).Value = false;
                }
                else
                {
                    host.RunLine(end);
                }

                // One frame lets the end take effect; after it the flight is over, the light rig
                // is gone and the camera is back within 4.5 m of the eye.
                host.RunLine("");
                Assert.False(BuildStateManager.IsBuildCameraActive, end);
                Assert.Null(Spot);
                Vector3 eye = host.Player.m_eye.position;
                Assert.True(Vector3.Distance(eye, Cam.position) < 4.5f, end);
            }
        }

        [Fact]
        public void SpotlightFollowsTheLightSettingsWhileFlying()
        {
            var host = Flying();
            Light light = Spot;
            Assert.Equal("MBH_BuildCameraRig", light.name);
            Assert.Equal(Cam, light.transform.parent);
            Assert.Equal(Vector3.zero, light.transform.localPosition);
            Assert.Equal((LightType.Spot, LightShadows.None, true), (light.type, light.shadows, light.enabled));
            Assert.Equal((1.5f, 30f, 90f, Color.white), (light.intensity, light.range, light.spotAngle, light.color));

            host.Setting<float>("Build Camera Light", "CameraLightIntensity").Value = 4f;
            host.Setting<float>("Build Camera Light", "CameraLightRange").Value = 50f;
            host.Setting<float>("Build Camera Light", "CameraLightSpotAngle").Value = 40f;
            host.Setting<Color>("Build Camera Light", "CameraLightColor").Value = Color.red;
            // The new values are not pushed to the light at once: it keeps 1.5 until the next
            // frame copies all four.
            Assert.Equal(1.5f, light.intensity);
            host.RunLine("");
            Assert.Equal((4f, 50f, 40f, Color.red), (light.intensity, light.range, light.spotAngle, light.color));

            // Turning the light off disables the component and leaves it in place, so the same
            // Light object is checked.
            host.Setting<bool>("Build Camera Light", "EnableCameraLight").Value = false;
            host.RunLine("");
            Assert.False(light.enabled);
        }

        [Fact]
        public void DemisterNeedsItsSettingAndAWisplightEffect()
        {
            var host = Flying();
            ParticleSystemForceField field = Field;
            // The field exists as soon as the flight starts, on the effect layer and carrying a
            // Demister component, but stays inactive while the player has no Demister status
            // effect.
            Assert.False(field.gameObject.activeSelf);
            Assert.Equal(LayerMask.NameToLayer("effect"), field.gameObject.layer);
            Assert.NotNull(field.GetComponent<Demister>());
            Assert.Equal((ParticleSystemForceFieldShape.Sphere, 0f, 15f), (field.shape, field.startRange, field.endRange));
            Assert.Equal((-0.15f, 0f, 0f), (field.gravity.constant, field.gravityFocus.constant, field.drag.constant));

            // Giving the player the effect and running eight frames activates the field.
            host.RunLine("effect=Demister");
            host.RunLine("8x");
            Assert.True(field.gameObject.activeSelf);

            // Turning the setting off deactivates the field even though the effect is still
            // present.
            host.Setting<bool>("Build Camera Extras", "EnableCameraDemister").Value = false;
            host.RunLine("");
            Assert.False(field.gameObject.activeSelf);

            // With the effect removed and the setting back on, the field stays off because a
            // wisplight is still required; the new 30 m radius reaches endRange even while the
            // field is inactive.
            host.Player.GetSEMan().RemoveStatusEffect("Demister".GetStableHashCode());
            host.Setting<bool>("Build Camera Extras", "EnableCameraDemister").Value = true;
            host.Setting<float>("Build Camera Extras", "CameraDemisterRadius").Value = 30f;
            host.RunLine("");
            Assert.False(field.gameObject.activeSelf);
            Assert.Equal(30f, field.endRange);

            // Dropping the wisplight requirement is enough to activate the field without the
            // effect.
            host.Setting<bool>("Build Camera Extras", "RequireWisplightForDemister").Value = false;
            host.RunLine("");
            Assert.True(field.gameObject.activeSelf);
        }

        [Fact]
        public void AutoPickupCollectsDropsNearTheCameraWhileResting()
        {
            var host = TestHost.Fresh();
            // Flying with no comfort effect picks nothing up in ten frames.
            host.RunLine("B");
            host.RunLine("10x");
            Assert.Equal(0, Wood(host));

            // With Resting, the single drop's 5 wood are collected within eight frames, announced
            // on the HUD, and the drop is destroyed.
            host.RunLine("effect=Resting");
            host.RunLine("8x");
            Assert.Equal(5, Wood(host));
            Assert.Contains("Picked up", Messages);
            Assert.Empty(Object.FindObjectsOfType<ItemDrop>());

            // Each pass drops the comfort requirement and removes one other condition instead: a
            // radius of 1 m, the drop lying in tar, or the feature turned off.
            foreach (string skip in new[] { "radius", "tar", "off" })
            {
                host = TestHost.Fresh();
                host.Setting<bool>("Build Camera Extras", "RequireComfortForAutoPickup").Value = false;
                host.Setting<float>("Build Camera Extras", "AutoPickupRadius").Value = skip == "radius" ? 1f : 5f;
                host.Setting<bool>("Build Camera Extras", "EnableAutoPickup").Value = skip != "off";
                Object.FindObjectsOfType<ItemDrop>().Single().m_inTar = skip == "tar";
                host.RunLine("B");
                host.RunLine("10x");
                Assert.Equal(0, Wood(host));
            }
        }

        [Fact]
        public void AutoPickupHonoursWardsOwnershipAndTheBagLimits()
        {
            var host = TestHost.Fresh();
            host.Setting<bool>("Build Camera Extras", "RequireComfortForAutoPickup").Value = false;
            // A ward owned by player 99, with the drop's ZDO also owned by 99, blocks the pickup,
            // and the drop's ownership is not taken either.
            var ward = new GameObject("ward").AddComponent<PrivateArea>();
            ward.m_ownerID = 99L;
            ItemDrop drop = Object.FindObjectsOfType<ItemDrop>().Single();
            drop.m_nview.GetZDO().SetOwner(99L);
            // A carry limit of 5 is too low for the drop; this is checked once the ward has been
            // destroyed.
            host.Player.m_maxCarryWeight = 5f;
            host.RunLine("B");
            host.RunLine("8x");
            Assert.Equal(0, Wood(host));
            Assert.False(drop.m_nview.IsOwner());

            Object.Destroy(ward.gameObject);
            host.RunLine("8x");
            Assert.Equal(0, Wood(host));
            Assert.Equal("You are carrying too much", MessageHud.instance.m_messages.Last().Text);
            // Width 0 leaves no room in the inventory; during the next 30 frames (1 s) the
            // full-inventory alert is held back, and after 70 more (100 frames, over 3 s) it
            // shows.
            host.Player.m_inventory.m_width = 0;
            host.RunLine("30x");
            // One alert at most every 3 s across both messages.
            Assert.DoesNotContain("Inventory is full", Messages);
            host.RunLine("70x");
            Assert.Equal("Inventory is full", MessageHud.instance.m_messages.Last().Text);

            // Restoring room and carry weight lets the scans move on to taking ownership of the
            // drop.
            host.Player.m_inventory.m_width = 8;
            host.Player.m_maxCarryWeight = 300f;
            // Not ours yet: a scan asks for ownership, and a later scan takes it.
            for (int i = 0; i < 8 && !drop.m_nview.IsOwner(); i++) host.RunLine("");
            Assert.True(drop.m_nview.IsOwner());
            Assert.Equal(0, Wood(host));
            host.RunLine("8x");
            Assert.Equal(5, Wood(host));
        }

        [Fact]
        public void MirrorUsesTheFlyingCameraAsTheActiveCamera()
        {
            var host = Flying();
            // During the flight, the active camera used for placement is GameCamera's own camera.
            Assert.Same(GameCamera.instance.m_camera, Utilities.CameraUtils.GetActiveCamera());
            host.RunLine("mouse=30,0");
            host.RunLine("10x");
            // The camera is turned to yaw 90 and the ghost by one wheel step of 7.5°, and ' then
            // mirrors it: 2 × 90 − 7.5 gives the 172.5° asserted.
            host.RunLine("wheel=1");
            host.RunLine("'");
            host.RunLine("");
            Assert.Equal(172.5f, host.Player.m_placementGhost.transform.eulerAngles.y, 2);
        }
    }
}
