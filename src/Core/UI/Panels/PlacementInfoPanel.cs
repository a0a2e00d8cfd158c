/*
 * Shows a live readout of the current placement target (name or prefab, Euler rotation,
 * quaternion, distance and world position) in a HUD panel. Refresh is meant to be called every
 * frame: it reads the visibility toggles, finds the target and builds a quantized snapshot of
 * everything shown. Row text is rewritten only when that snapshot differs from the last one.
 * Target switches, the SetActive(false) override, font-size changes and config toggle events all
 * clear the snapshot flag, so the next Refresh redraws in full. The constructor subscribes to six
 * config toggles, and Destroy must run to remove those handlers.
 */
using QuaraVel.Configuration;
using QuaraVel.Core.Rotation;
using QuaraVel.Core.State;
using QuaraVel.Utilities;
using System;
using UnityEngine;

namespace QuaraVel.Core.UI.Panels
{
    /// <summary>
    /// Live placement readout panel. Renders ghost-derived diagnostics through the
    /// standard HUD row model, with quantized, version-stamped refresh gating.
    /// </summary>
    public sealed class PlacementInfoPanel : HudPanelBase
    {
        // ---- Fields -----------------------------------------------------------

        private readonly HudLabelRow _nameRow;
        private readonly HudLabelRow _rotationRow;
        private readonly HudLabelRow _quaternionRow;
        private readonly HudLabelRow _distanceRow;

        /// <summary>
        /// Only meaningful while _hasValidSnapshot is true; every invalidation path clears that
        /// flag and leaves the struct as it is.
        /// </summary>
        private PanelStateSnapshot _lastSnapshot;
        /// <summary>
        /// Used to detect a switch to a different target; the SetActive(false) override sets it
        /// back to zero.
        /// </summary>
        private int _lastTargetInstanceId;
        private bool _hasValidSnapshot;
        /// <summary>
        /// Fallback text for the name row when the target has no Piece component; recomputed only
        /// when the target instance ID changes.
        /// </summary>
        private string _cachedPrefabName = string.Empty;

        // ---- Constructor ------------------------------------------------------

        public PlacementInfoPanel(Transform crosshairTransform)
            : base(crosshairTransform, "MBH_PlacementInfoPanel", ModConfig.Hud.PlacementPanelLayout)
        {
            // Rows appear in this order; the name and distance rows get their labels replaced in
            // Refresh, so these labels are only initial text.
            _nameRow = Panel.AddRow("Placing ▥:", true);
            _rotationRow = Panel.AddRow("Rotation ⦿:", true);
            _quaternionRow = Panel.AddRow("Quaternion ⌘:", true);
            _distanceRow = Panel.AddRow("Distance ➡:", true);

            // Min anchor, max anchor and pivot are all set to the left edge at mid-height.
            Panel.SetAnchors(new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f));
            SubscribeFieldEvents();
            // Starts hidden; the first Refresh decides whether to show it.
            Panel.SetActive(false);
        }

        // ---- Per-Frame Refresh ------------------------------------------------

        public void Refresh(Player? localPlayer)
        {
            // Terrain-op ghosts hide the rotation fields.
            bool isTerrainOp = BuildStateManager.IsTerrainOpGhostActive;

            bool showName = ModConfig.Hud.ShowGhostName.Value;
            bool showPrefab = ModConfig.Hud.ShowGhostPrefab.Value;
            // A terrain-op ghost forces both rotation fields off, which also clears their bits in
            // stateFlags.
            bool showRotation = ModConfig.Hud.ShowGhostEuler.Value && !isTerrainOp;
            bool showQuat = ModConfig.Hud.ShowGhostQuaternion.Value && !isTerrainOp;
            bool showDistance = ModConfig.Hud.ShowGhostDistance.Value;
            bool showWorldPosition = ModConfig.Hud.ShowGhostWorldPosition.Value;

            bool hasAnyField = showName || showPrefab || showRotation || showQuat
                || showDistance || showWorldPosition;

            // Hiding goes through the SetActive override, so the target ID, cached name and
            // snapshot are reset as well.
            if (!ModConfig.Hud.PlacementPanelLayout.Show.Value || !hasAnyField)
            {
                SetActive(false);
                return;
            }

            GameObject? target = BuildStateManager.GetActiveTargetObject(localPlayer);
            // Checking activeInHierarchy means a target that exists but is disabled also hides the
            // panel.
            if (target == null || !target.activeInHierarchy)
            {
                SetActive(false);
                return;
            }

            int targetInstanceId = target.GetInstanceID();
            // On a new target the prefab name is looked up once and cached, and the old snapshot
            // is dropped. Resetting the clamped width lets the panel shrink to fit the new text.
            if (targetInstanceId != _lastTargetInstanceId)
            {
                _lastTargetInstanceId = targetInstanceId;
                _cachedPrefabName = Utils.GetPrefabName(target);
                _hasValidSnapshot = false;
                Panel.ResetClampedWidth();
            }

            Panel.SetActive(true);

            // Quantize every displayed value so the cache key only changes when displayed text
            // would change. Distance is reduced to one-tenth-meter resolution before quantizing.
            bool isInPlaceEdit = BuildStateManager.EditState == PlacementEditState.InPlaceEdit;
            // Packs the edit mode and each toggle into bits. For example, in-place edit with only
            // name and distance shown gives 1 | 2 | 32 = 35, so flipping any toggle changes the
            // key even if the numbers stay the same.
            int stateFlags = (isInPlaceEdit ? 1 : 0)
                | (showName ? 2 : 0) | (showPrefab ? 4 : 0)
                | (showRotation ? 8 : 0) | (showQuat ? 16 : 0)
                | (showDistance ? 32 : 0) | (showWorldPosition ? 64 : 0);
            Transform t = target.transform;

            // Values for hidden fields stay at zero or identity, so they never change the snapshot
            // and force a redraw.
            Vector3 worldPosition = (showDistance || showWorldPosition) ? t.position : Vector3.zero;
            float distance = showDistance ? Vector3.Distance(localPlayer!.transform.position, worldPosition) : 0f;
            Quaternion worldRot = (showRotation || showQuat) ? t.rotation : Quaternion.identity;
            Vector3 euler = Vector3.zero;
            if (showRotation)
            {
                // Raw world Euler angles are shown only outside precision mode and in the Normal
                // edit state; otherwise the snapped angles from the rotation engine are shown.
                euler = !BuildStateManager.IsPrecisionModeActive && BuildStateManager.EditState == PlacementEditState.Normal
                    ? worldRot.eulerAngles
                    : PieceRotationEngine.GetSnappedEulerAngles();
            }

            // Matches the displayed "0.#" format. For example, 12.34 m becomes RoundToInt(123.4) =
            // 123, so moving to 12.36 m (124) redraws, while 12.32 m (123) does not.
            int currentDistanceTenths = showDistance ? Mathf.RoundToInt(distance * 10f) : 0;
            Vector3Int currentQuantizedPosition = showWorldPosition
                ? HudTheme.QuantizeCoordinates(worldPosition) : Vector3Int.zero;
            Vector3Int currentQuantizedEuler = showRotation ? HudTheme.QuantizeEuler(euler) : Vector3Int.zero;
            // When the quaternion row is hidden, the default quantized value is stored so that it
            // stays constant.
            PanelStateSnapshot currentSnapshot = new PanelStateSnapshot(
                targetInstanceId, stateFlags, currentDistanceTenths,
                currentQuantizedPosition, currentQuantizedEuler,
                showQuat ? HudTheme.QuantizeQuaternion(worldRot) : default,
                HudTheme.ThemeVersion);

            // An unchanged key returns before any row text or width update, which is what keeps
            // per-frame calls cheap.
            if (_hasValidSnapshot && currentSnapshot.Equals(_lastSnapshot)) return;
            _lastSnapshot = currentSnapshot;
            _hasValidSnapshot = true;

            _nameRow.SetActive(showName || showPrefab);
            if (showName || showPrefab)
            {
                string nameLabel = isInPlaceEdit ? "Editing ▥:" : "Placing ▥:";
                // Pieces get the name format chosen by the two toggles; any other object falls
                // back to its cached prefab name.
                string nameValue = target.TryGetComponent<Piece>(out var p)
                    ? PieceUtils.FormatPanelName(p, showName, showPrefab) : _cachedPrefabName;
                _nameRow.SetText(nameLabel, nameValue);
            }

            _rotationRow.SetActive(showRotation);
            if (showRotation) _rotationRow.SetValue(HudTheme.FormatEuler(euler));

            _quaternionRow.SetActive(showQuat);
            if (showQuat) _quaternionRow.SetValue(HudTheme.FormatQuaternion(worldRot));

            _distanceRow.SetActive(showDistance || showWorldPosition);
            if (showDistance || showWorldPosition)
            {
                // The label says Distance whenever distance is shown. With both fields shown, the
                // value reads, for example, "12.3m", then the broken-bar separator, then the
                // formatted coordinates.
                string distLabel = showDistance ? "Distance ➡:" : "Position ➡:";
                string distValue;
                if (showDistance && showWorldPosition)
                    distValue = $"{distance:0.#}m{HudTheme.BrokenBarSeparator}{HudTheme.FormatCoordinates(worldPosition)}";
                else if (showDistance)
                    distValue = $"{distance:0.#}m";
                else
                    distValue = HudTheme.FormatCoordinates(worldPosition);
                _distanceRow.SetText(distLabel, distValue);
            }

            // Runs only after the row text has changed.
            Panel.UpdateClampedWidth();
        }

        // ---- IActivatable -----------------------------------------------------

        public override void SetActive(bool active)
        {
            if (!active)
            {
                // Zeroing the ID makes the next Refresh treat any non-zero target ID as new, so
                // the name is cached again and the width is reset.
                _lastTargetInstanceId = 0;
                _cachedPrefabName = string.Empty;
                _hasValidSnapshot = false;
                Panel.ResetClampedWidth();
            }
            base.SetActive(active);
        }

        public override void Destroy()
        {
            // Without this the config events keep holding this panel and calling its handler after
            // it is destroyed.
            UnsubscribeFieldEvents();
            base.Destroy();
        }

        // ---- Overrides --------------------------------------------------------

        protected override void OnFontSizeChanged()
        {
            // A new font size changes the rendered width even for identical values, so the next
            // Refresh must rewrite the rows.
            _hasValidSnapshot = false;
        }

        // ---- Field-Change Subscriptions ---------------------------------------

        private void SubscribeFieldEvents()
        {
            // The panel-level Show toggle is not in this list; Refresh reads it directly every
            // call.
            ModConfig.Hud.ShowGhostName.SettingChanged += OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostPrefab.SettingChanged += OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostEuler.SettingChanged += OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostQuaternion.SettingChanged += OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostDistance.SettingChanged += OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostWorldPosition.SettingChanged += OnFieldVisibilityChanged;
        }

        private void UnsubscribeFieldEvents()
        {
            ModConfig.Hud.ShowGhostName.SettingChanged -= OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostPrefab.SettingChanged -= OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostEuler.SettingChanged -= OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostQuaternion.SettingChanged -= OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostDistance.SettingChanged -= OnFieldVisibilityChanged;
            ModConfig.Hud.ShowGhostWorldPosition.SettingChanged -= OnFieldVisibilityChanged;
        }

        /// <summary>
        /// Fires when a Ghost-subsection toggle changes. Instead of reading every
        /// field from config, we just invalidate the snapshot and let the next
        /// frame's Refresh() cycle rebuild it from live state.
        /// </summary>
        private void OnFieldVisibilityChanged(object? sender, EventArgs eventArgs)
        {
            // Resetting the width lets the panel shrink when a field is turned off.
            _hasValidSnapshot = false;
            Panel.ResetClampedWidth();
        }

        // ---- Change-Detection Snapshot ----------------------------------------

        /// <summary>Immutable, quantized, version-stamped snapshot of all displayed inputs.</summary>
        private readonly struct PanelStateSnapshot : IEquatable<PanelStateSnapshot>
        {
            /// <summary>
            /// Holds only integer or quantized values, so plain equality matches "the displayed
            /// text would be the same".
            /// </summary>
            public readonly int InstanceId;
            public readonly int StateFlags;
            public readonly int DistanceTenths;
            public readonly Vector3Int QuantizedPosition;
            public readonly Vector3Int QuantizedEuler;
            public readonly HudTheme.QuantizedQuaternion QuantizedRotation;
            public readonly int ThemeVersion;

            public PanelStateSnapshot(int instanceId, int stateFlags, int distanceTenths,
                                      Vector3Int quantizedPosition, Vector3Int quantizedEuler,
                                      HudTheme.QuantizedQuaternion quantizedRotation, int themeVersion)
            {
                InstanceId = instanceId;
                StateFlags = stateFlags;
                DistanceTenths = distanceTenths;
                QuantizedPosition = quantizedPosition;
                QuantizedEuler = quantizedEuler;
                QuantizedRotation = quantizedRotation;
                ThemeVersion = themeVersion;
            }

            public bool Equals(PanelStateSnapshot other)
            {
                // Every field takes part. ThemeVersion is included so a theme change forces a
                // redraw even when all values are unchanged.
                return InstanceId == other.InstanceId
                    && StateFlags == other.StateFlags
                    && DistanceTenths == other.DistanceTenths
                    && QuantizedPosition.Equals(other.QuantizedPosition)
                    && QuantizedEuler.Equals(other.QuantizedEuler)
                    && QuantizedRotation.Equals(other.QuantizedRotation)
                    && ThemeVersion == other.ThemeVersion;
            }
        }
    }
}
