/*
 * Draws a rotation and translation gizmo around the local player's current build target by passing
 * a per-frame GizmoDrawContext to whichever IGizmoRenderer backend the configured style selects.
 * Awake registers the controller and creates the backend. Each LateUpdate checks mod,
 * precision-mode and target state; if any check fails it hides the gizmo, and otherwise it
 * resolves ring bases and translation axes from the target's rotation and calls Render. The ring
 * radius comes from the target's solid collider bounds, cached per target instance id and retried
 * for a bounded number of frames while those bounds read as zero. _wasVisible ensures a drawn
 * backend gets OnHide before it is hidden or disposed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.Visuals.Gizmo
{
    /// <summary>
    ///     Per-player controller that hands drawing to the active Gizmo rendering backend.
    /// </summary>
    public sealed class GizmoController : MonoBehaviour
    {
        /// <summary>
        /// Used when the target has no solid colliders and while its bounds still read as zero, and
        /// as the starting radius for each newly tracked target.
        /// </summary>
        private const float DefaultRadius = 1.8f;
        private const float MinRadius = 1.325f;
        private const float MaxRadius = 6f;
        /// <summary>
        /// The larger horizontal half-extent is multiplied by this and then clamped to
        /// MinRadius..MaxRadius: extent 2 gives 2.85, extent 0.5 gives 0.7125 clamped up to 1.325,
        /// extent 5 gives 7.125 clamped down to 6.
        /// </summary>
        private const float RadiusPaddingFactor = 1.425f;
        /// <summary>
        /// The number of consecutive zero-size frames tolerated before the default radius is locked
        /// in for the current target.
        /// </summary>
        private const int MaxRadiusRetries = 10;
        /// <summary>
        /// One buffer is shared by every controller; CalculateRadius fills it and clears it within
        /// a single call, so it holds no colliders between calls.
        /// </summary>
        private static readonly List<Collider> ColliderBuffer = new List<Collider>(16);

        private IGizmoRenderer _activeTheme;
        /// <summary>
        /// Reset to 0 when the target disappears, so the next target seen is treated as new and its
        /// radius is recalculated.
        /// </summary>
        private int _trackedTargetInstanceId;
        private float _calculatedRadius = DefaultRadius;
        private int _radiusRetryCount;
        /// <summary>
        /// Stays false while the radius is deferred, so UpdateTargetBounds calls CalculateRadius
        /// again on the next frame.
        /// </summary>
        private bool _radiusCalculated;
        /// <summary>
        /// Set after each Render and cleared once OnHide has been sent or the backend is replaced,
        /// so OnHide is sent once per visible stretch rather than every hidden frame.
        /// </summary>
        private bool _wasVisible;

        private void Awake()
        {
            GizmoRendering.RegisterController(this);
            SetStyle(Configuration.ModConfig.Build.GizmoRendererStyle.Value);
            // The component starts enabled only if precision mode is already active; Unity calls
            // LateUpdate only while it is enabled.
            enabled = Core.State.BuildStateManager.IsPrecisionModeActive;
        }

        private void OnDisable()
        {
            // Once disabled, LateUpdate no longer runs and cannot hide the gizmo, so a backend
            // that was drawing is told to hide here.
            HideIfVisible();
        }

        private void LateUpdate()
        {
            GameObject target = Core.State.BuildStateManager.GetActiveTargetObject(Player.m_localPlayer);
            if (_activeTheme == null ||
                !Configuration.ModConfig.General.EnableMod.Value ||
                !Core.State.BuildStateManager.IsPrecisionModeActive ||
                !target ||
                !target.activeInHierarchy ||
                Core.State.BuildStateManager.IsTerrainOpGhostActive)
            {
                HideIfVisible();
                // The tracked id is cleared only when the target is gone. An inactive target keeps
                // its cached radius and reuses it when it becomes active again.
                if (!target)
                {
                    _trackedTargetInstanceId = 0;
                }

                return;
            }

            // The radius is refreshed before the context is built, so this frame already uses the
            // current target's value.
            UpdateTargetBounds(target);

            Transform targetTransform = target.transform;
            Quaternion pieceRotation = targetTransform.rotation;
            (Quaternion pitchRingBasis, Quaternion yawRingBasis, Quaternion rollRingBasis) =
                Core.Rotation.PieceRotationEngine.ResolveRingBases(pieceRotation);
            (Vector3 rightAxis, Vector3 upAxis, Vector3 forwardAxis) =
                Core.Placement.BuildFrameBasis.ResolveTranslationAxes(pieceRotation);
            // Configuration values are read fresh every frame, so changes to colours, scale or
            // lighting show on the next frame.
            var context = new GizmoDrawContext(
                targetTransform.position,
                _calculatedRadius,
                Configuration.ModConfig.Build.GizmoScale.Value,
                pitchRingBasis,
                yawRingBasis,
                rollRingBasis,
                Core.State.BuildStateManager.ActiveAxis,
                rightAxis, upAxis, forwardAxis,
                Configuration.ModConfig.Build.GizmoPitchRingColor.Value,
                Configuration.ModConfig.Build.GizmoYawRingColor.Value,
                Configuration.ModConfig.Build.GizmoRollRingColor.Value,
                Configuration.ModConfig.Build.GizmoRightArrowColor.Value,
                Configuration.ModConfig.Build.GizmoUpArrowColor.Value,
                Configuration.ModConfig.Build.GizmoForwardArrowColor.Value,
                Configuration.ModConfig.Build.EnableGizmoLighting.Value);
            _activeTheme.Render(in context);
            _wasVisible = true;
        }

        private void OnDestroy()
        {
            DisposeActiveTheme();
            GizmoRendering.UnregisterController(this);
        }

        /// <summary>
        /// Does nothing if the requested style is already active. Otherwise it hides and disposes
        /// the old backend before creating the new one. If creation yields null, LateUpdate keeps
        /// hiding and draws nothing.
        /// </summary>
        public void SetStyle(Configuration.GizmoStyle style)
        {
            if (_activeTheme != null && _activeTheme.Style == style)
            {
                return;
            }

            DisposeActiveTheme();
            _activeTheme = GizmoRendering.CreateTheme(style);
            // The new backend has not drawn anything yet, so it must not receive OnHide until
            // after its first Render.
            _wasVisible = false;
        }

        private void HideIfVisible()
        {
            if (!_wasVisible)
            {
                return;
            }

            _activeTheme?.OnHide();
            _wasVisible = false;
        }

        private void DisposeActiveTheme()
        {
            if (_activeTheme == null)
            {
                return;
            }

            // A visible backend receives OnHide before Dispose, matching the order HideIfVisible
            // uses.
            if (_wasVisible)
            {
                _activeTheme.OnHide();
                _wasVisible = false;
            }

            _activeTheme.Dispose();
            _activeTheme = null;
        }

        private void UpdateTargetBounds(GameObject targetObject)
        {
            int instanceId = targetObject.GetInstanceID();
            // A different instance id means a different object, so the cached radius and retry
            // state are discarded.
            if (instanceId != _trackedTargetInstanceId)
            {
                _trackedTargetInstanceId = instanceId;
                _calculatedRadius = DefaultRadius;
                _radiusRetryCount = 0;
                _radiusCalculated = false;
            }

            if (!_radiusCalculated)
            {
                CalculateRadius(targetObject);
            }
        }

        private void CalculateRadius(GameObject targetObject)
        {
            // Unity's list overload refills the buffer with colliders on the target and its active
            // children.
            targetObject.GetComponentsInChildren(ColliderBuffer);
            int colliderCount = ColliderBuffer.Count;

            var mergedBounds = new Bounds();
            int verifiedColliderCount = 0;
            for (int i = 0; i < colliderCount; i++)
            {
                Collider col = ColliderBuffer[i];
                // Destroyed, disabled and trigger colliders are skipped, so only solid colliders
                // shape the radius.
                if (!col || !col.enabled || col.isTrigger)
                {
                    continue;
                }

                if (verifiedColliderCount == 0)
                {
                    // Seed from the first collider so empty Bounds() at world origin cannot inflate the result.
                    mergedBounds = col.bounds;
                }
                else
                {
                    mergedBounds.Encapsulate(col.bounds);
                }

                verifiedColliderCount++;
            }

            // Cleared straight away so the static buffer does not keep collider references until
            // the next calculation.
            ColliderBuffer.Clear();

            // Having no solid colliders is treated as final: the default radius is locked in
            // without retrying.
            if (verifiedColliderCount == 0)
            {
                _calculatedRadius = DefaultRadius;
                _radiusCalculated = true;
                return;
            }

            // A squared size under 0.0001 means the merged size is under 0.01. The default radius
            // is used for this frame and, because _radiusCalculated stays false, the calculation
            // repeats next frame, up to MaxRadiusRetries times.
            if (mergedBounds.size.sqrMagnitude < 0.0001f)
            {
                _calculatedRadius = DefaultRadius;
                _radiusRetryCount++;
                if (_radiusRetryCount >= MaxRadiusRetries)
                {
                    _radiusCalculated = true;
                    if (Configuration.ModConfig.IsDebugLogging)
                    {
                        Plugin.LogDebug($"[GizmoController] Target '{targetObject.name}' collider bounds remained zero after " +
                                        $"{MaxRadiusRetries} frames. Locking default radius ({DefaultRadius:F2}m).");
                    }
                }
                else if (_radiusRetryCount == 1 && Configuration.ModConfig.IsDebugLogging)
                {
                    Plugin.LogDebug($"[GizmoController] Target '{targetObject.name}' collider bounds uninitialized on frame 0. " +
                                    "Deferring radius calculation.");
                }

                return;
            }

            // Only the x and z extents count, so a tall, narrow piece gets a radius based on its
            // footprint rather than its height.
            float maxHorizontalExtent = Mathf.Max(mergedBounds.extents.x, mergedBounds.extents.z);
            _calculatedRadius = Mathf.Clamp(maxHorizontalExtent * RadiusPaddingFactor,
                MinRadius,
                MaxRadius);
            _radiusCalculated = true;

            if (Configuration.ModConfig.IsDebugLogging)
            {
                Plugin.LogDebug($"[GizmoController] Resolved bounds for '{targetObject.name}': extent={maxHorizontalExtent:F2}m across {verifiedColliderCount} solid colliders -> radius={_calculatedRadius:F2}m.");
            }
        }
    }
}
