/*
 * Keeps a spotlight and a mist-clearing force field attached to the Build Camera, building them
 * lazily and reconfiguring them only when watched settings change. Initialize subscribes to eight
 * Build settings, and Cleanup unsubscribes and destroys the rig; between those calls the caller
 * drives UpdateRig with the player and the camera transform. UpdateRig rebuilds the rig if any
 * part is gone, pushes config values while the dirty flag is set, and then switches the demister
 * object on or off. When a Wisplight is required, the player's status effects are probed at most
 * every 0.25 seconds. All state is static, so at most one rig is tracked at a time.
 */
using QuaraVel.Configuration;
using UnityEngine;

namespace QuaraVel.Core.Camera
{
    public static class BuildCameraRig
    {
        /// <summary>
        /// Resolved once on first use of the class; the demister object is placed on this layer.
        /// </summary>
        private static readonly int EffectLayer = LayerMask.NameToLayer("effect");

        private const float WisplightCheckInterval = 0.25f;

        private static GameObject _rigObject;
        private static Light _light;
        private static GameObject _demisterObject;
        private static ParticleSystemForceField _forceField;

        /// <summary>
        /// Starts true so a freshly built rig receives config values even if no setting has
        /// changed.
        /// </summary>
        private static bool _settingsDirty = true;
        /// <summary>
        /// Time.time after which the next Wisplight probe may run. Setting it to 0 makes the next
        /// UpdateRig probe.
        /// </summary>
        private static float _nextWisplightCheckTime;
        private static bool _cachedHasWisplight;

        public static void Initialize()
        {
            // Calling Cleanup first removes any earlier subscriptions (removing a handler that is
            // not attached does nothing) and destroys any old rig. This way a second Initialize
            // still leaves exactly one subscription per event.
            Cleanup();
            ModConfig.Build.EnableCameraLight.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.CameraLightColor.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.CameraLightIntensity.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.CameraLightRange.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.CameraLightSpotAngle.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.EnableCameraDemister.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.RequireWisplightForDemister.SettingChanged += OnRigSettingChanged;
            ModConfig.Build.CameraDemisterRadius.SettingChanged += OnRigSettingChanged;
            _settingsDirty = true;
            _nextWisplightCheckTime = 0f; // force one probe on the first UpdateRig call
        }

        public static void Cleanup()
        {
            ModConfig.Build.EnableCameraLight.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.CameraLightColor.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.CameraLightIntensity.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.CameraLightRange.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.CameraLightSpotAngle.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.EnableCameraDemister.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.RequireWisplightForDemister.SettingChanged -= OnRigSettingChanged;
            ModConfig.Build.CameraDemisterRadius.SettingChanged -= OnRigSettingChanged;
            Destroy();
        }

        public static void Destroy()
        {
            // Unity's bool conversion is false for an object that is already destroyed, so a rig
            // that went down with its camera is skipped here. Destroying the root also removes the
            // light and the child demister, and Unity completes that destroy at the end of the
            // frame.
            if (_rigObject)
            {
                UnityEngine.Object.Destroy(_rigObject);
            }
            // References are cleared immediately so the next UpdateRig rebuilds instead of
            // touching objects whose destroy is still pending.
            _rigObject = null;
            _light = null;
            _demisterObject = null;
            _forceField = null;
        }

        public static void UpdateRig(Player player, Transform cameraTransform)
        {
            // If any part of the rig was destroyed, rebuild the rig under the
            // given camera instead of touching destroyed objects.
            if (!_rigObject || !_light || !_demisterObject || !_forceField)
            {
                Destroy();
                Create(cameraTransform);
            }

            // Poll config only after a SettingChanged event set the dirty flag.
            if (_settingsDirty)
            {
                // Create also sets the dirty flag, so a rebuilt rig receives these values within
                // the same call.
                _light.enabled = ModConfig.Build.EnableCameraLight.Value;
                _light.color = ModConfig.Build.CameraLightColor.Value;
                _light.intensity = ModConfig.Build.CameraLightIntensity.Value;
                _light.range = ModConfig.Build.CameraLightRange.Value;
                _light.spotAngle = ModConfig.Build.CameraLightSpotAngle.Value;
                _forceField.endRange = ModConfig.Build.CameraDemisterRadius.Value;
                _settingsDirty = false;
            }

            bool active = false;
            // With the demister setting off, active stays false and the object is deactivated.
            // With Wisplight not required, the object is active whenever the setting is on.
            if (ModConfig.Build.EnableCameraDemister.Value)
            {
                if (!ModConfig.Build.RequireWisplightForDemister.Value)
                {
                    active = true;
                }
                else
                {
                    // Keep the status effect probe off the per-frame path.
                    if (Time.time >= _nextWisplightCheckTime)
                    {
                        // For example, a probe at Time.time 10.0 sets the next allowed probe to
                        // 10.25, so calls at 10.1 and 10.2 reuse the cached result.
                        _nextWisplightCheckTime = Time.time + WisplightCheckInterval;
                        _cachedHasWisplight = HasWisplightEffect(player);
                    }
                    active = _cachedHasWisplight;
                }
            }

            // Avoid redundant activate/deactivate calls while the state is stable.
            if (_demisterObject.activeSelf != active)
            {
                _demisterObject.SetActive(active);
            }
        }

        private static void OnRigSettingChanged(object sender, System.EventArgs eventArgs)
        {
            _settingsDirty = true;
            _nextWisplightCheckTime = 0f; // probe on the next UpdateRig tick
        }

        private static void Create(Transform cameraTransform)
        {
            _rigObject = new GameObject("MBH_BuildCameraRig");
            // Passing false for worldPositionStays puts the rig at the camera's own position and
            // rotation. The spot light shines along local +Z, so it points where the camera looks.
            _rigObject.transform.SetParent(cameraTransform, false);

            _light = _rigObject.AddComponent<Light>();
            _light.type = LightType.Spot;
            _light.shadows = LightShadows.None;

            _demisterObject = new GameObject("MBH_BuildCameraDemister")
            {
                layer = EffectLayer
            };
            // Start disabled; the first UpdateRig pass flips it on if conditions hold.
            _demisterObject.SetActive(false);
            _demisterObject.transform.SetParent(_rigObject.transform, false);

            // Only endRange comes from config, applied in UpdateRig; the other force field values
            // set here stay fixed for the life of the rig.
            _forceField = _demisterObject.AddComponent<ParticleSystemForceField>();
            _forceField.shape = ParticleSystemForceFieldShape.Sphere;
            _forceField.startRange = 0f;
            _forceField.gravity = -0.15f;
            _forceField.gravityFocus = 0f;
            _forceField.drag = 0f;
            _demisterObject.AddComponent<Demister>();
            _settingsDirty = true;
            _nextWisplightCheckTime = 0f; // force a fresh probe on the new rig
        }

        private static bool HasWisplightEffect(Player player)
        {
            // Walks the player's current status effects and returns true at the first SE_Demister
            // instance; returns false if none is found.
            System.Collections.Generic.List<StatusEffect> effects = player.GetSEMan().GetStatusEffects();
            for (int index = 0; index < effects.Count; index++)
            {
                StatusEffect statusEffect = effects[index];
                if (statusEffect != null && statusEffect is SE_Demister)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
