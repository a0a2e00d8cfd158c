using QuaraVel.Configuration;
using QuaraVel.Core.UI.Panels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Core.UI;

/// <summary>
///     Owns the HUD panels controllers. Placement and hover panels live under the native <c>Hud.m_crosshair</c> so they follow it.
/// </summary>
public sealed class HudManager : MonoBehaviour
{
    public static void Initialize()
    {
        ModConfig.General.EnableInfoPanels.SettingChanged += OnEnableInfoPanelsChanged;
    }

    /// <summary>
    ///     Attaches the HUD driver to the native Hud GameObject. Inspection panel creation is deferred until the native crosshair anchor is findable on this Hud instance, since <c>Awake</c> can run before Valheim finishes initialising <c>Hud.m_crosshair</c>.
    /// </summary>
    public static void AttachToHud(Hud hud)
    {
        // Attach is skipped when the feature is off, the Hud is null or destroyed, or a driver is
        // already attached.
        if (!ModConfig.General.EnableInfoPanels.Value || !hud || hud.TryGetComponent(out HudManager _)) return;
        hud.gameObject.AddComponent<HudManager>();
    }

    /// <summary>
    ///     Unsubscribes from the feature toggle and removes the attached driver. MonoBehaviour destruction is deferred, so the static singleton is released and cleared immediately.
    /// </summary>
    public static void Cleanup()
    {
        ModConfig.General.EnableInfoPanels.SettingChanged -= OnEnableInfoPanelsChanged;
        // Resources are released now rather than waiting for OnDestroy, because Unity defers
        // destruction.
        DestroyInstance();

        HudPanelView.Cleanup();
    }

    /// <summary>
    ///     Hides the native Valheim piece-health root while the hover panel shows piece health in its place.
    /// </summary>
    public static void UpdateNativePieceHealthBar(Hud hud)
    {
        // Any of these switches off leaves the native bar untouched. This method only ever hides
        // the bar and never re-shows it.
        if (!ModConfig.General.EnableMod.Value || !ModConfig.General.EnableInfoPanels.Value || !ModConfig.Hud.HideNativeCrosshairHealthBar.Value || !ModConfig.Hud.HoverPanelLayout.Show.Value || !ModConfig.Hud.ShowHoverHealth.Value || !hud || !hud.m_pieceHealthRoot) return;
        // The bar is only deactivated when it is active, so repeated calls cost nothing.
        if (hud.m_pieceHealthRoot.gameObject.activeSelf) hud.m_pieceHealthRoot.gameObject.SetActive(false);
    }

    private static void DestroyInstance()
    {
        if (_instance)
        {
            // Release now because Destroy only takes effect later in the frame.
            _instance.ReleaseManagedResources();
            Destroy(_instance);
            _instance = null;
        }
    }

    private static void OnEnableInfoPanelsChanged(object sender, EventArgs eventArgs)
    {
        // Hud.instance may be null here, and AttachToHud returns early in that case.
        if (ModConfig.General.EnableInfoPanels.Value) AttachToHud(Hud.instance);
        else DestroyInstance();
    }

    private void Awake()
    {
        // _instance is set before anything else so DestroyInstance can reach this driver.
        _instance = this;
        // The wait must exist before InspectionPollLoop first yields it.
        RebuildWaitInstruction();

        _globalInfoPanel = new GlobalInfoPanel(transform);
        _precisionInfoPanel = new PrecisionInfoPanel(transform);

        // Creation may be deferred until the crosshair exists. The poll loop retries.
        EnsureInspectionPanels();

        ModConfig.Hud.InfoUpdateInterval.SettingChanged += OnUpdateIntervalChanged;
        // Inspection panels refresh on the configured interval. The control panels refresh every
        // frame in Update.
        _inspectionCoroutine = StartCoroutine(InspectionPollLoop());
    }

    private void Update()
    {
        if (!ModConfig.General.EnableMod.Value)
        {
            HideControlPanels();
            HideInspectionPanels();
            return;
        }

        Player player = Player.m_localPlayer;
        if (!player)
        {
            HideControlPanels();
            HideInspectionPanels();
            return;
        }

        _globalInfoPanel.Refresh(player);
        _precisionInfoPanel.Refresh(player);
    }

    private void OnDestroy()
    {
        ReleaseManagedResources();
        // _instance is only cleared when it still points here, so a late destroy of an old driver
        // never drops a newer one.
        if (ReferenceEquals(_instance, this)) _instance = null;
    }

    private void ReleaseManagedResources()
    {
        // Disabling stops Update from refreshing panels that are about to be destroyed.
        enabled = false;
        ModConfig.Hud.InfoUpdateInterval.SettingChanged -= OnUpdateIntervalChanged;

        if (_inspectionCoroutine != null)
        {
            StopCoroutine(_inspectionCoroutine);
            _inspectionCoroutine = null;
        }

        _globalInfoPanel.Destroy();
        _precisionInfoPanel.Destroy();

        if (_placementInfoPanel != null)
        {
            _placementInfoPanel.Destroy();
            _placementInfoPanel = null;
        }

        if (_hoverInfoPanel != null)
        {
            _hoverInfoPanel.Destroy();
            _hoverInfoPanel = null;
        }
    }

    #region Inspection Panels

    /// <summary>
    ///     Constructs the inspection panels under <c>Hud.m_crosshair</c>. Safe to call repeatedly; bails when the native crosshair anchor is not yet initialized (e.g. on the very first Awake of a freshly loaded scene) so the next pass can retry.
    /// </summary>
    private void EnsureInspectionPanels()
    {
        if (_placementInfoPanel != null && _hoverInfoPanel != null) return;

        if (!TryGetComponent(out Hud hud) || !hud.m_crosshair)
        {
            if (!_loggedMissingCrosshair && ModConfig.IsDebugLogging)
            {
                _loggedMissingCrosshair = true;
                Plugin.LogDebug("[HudManager] Could not locate Hud.m_crosshair. Deferring inspection panel creation.");
            }

            return;
        }

        _loggedMissingCrosshair = false;
        Transform crosshairTransform = hud.m_crosshair.transform;

        if (_placementInfoPanel == null) _placementInfoPanel = new PlacementInfoPanel(crosshairTransform);
        if (_hoverInfoPanel == null) _hoverInfoPanel = new HoverInfoPanel(crosshairTransform);
    }

    private IEnumerator InspectionPollLoop()
    {
        while (true)
        {
            // The wait comes first, so the first refresh happens one interval after start.
            // _cachedWait is read on each pass, so interval changes apply at the next wait.
            yield return _cachedWait;

            if (!ModConfig.General.EnableMod.Value)
            {
                HideInspectionPanels();
                continue;
            }

            Player player = Player.m_localPlayer;
            if (!player)
            {
                HideInspectionPanels();
                continue;
            }

            // Creation is retried on every tick until the crosshair anchor exists.
            if (_placementInfoPanel == null || _hoverInfoPanel == null) EnsureInspectionPanels();

            if (_placementInfoPanel != null) _placementInfoPanel.Refresh(player);
            if (_hoverInfoPanel != null) _hoverInfoPanel.Refresh(player);
        }
    }

    #endregion

    private void HideControlPanels()
    {
        _globalInfoPanel.SetActive(false);
        _precisionInfoPanel.SetActive(false);
    }

    private void HideInspectionPanels()
    {
        if (_placementInfoPanel != null) _placementInfoPanel.SetActive(false);
        if (_hoverInfoPanel != null) _hoverInfoPanel.SetActive(false);
    }

    private void OnUpdateIntervalChanged(object sender, EventArgs eventArgs)
    {
        RebuildWaitInstruction();
    }

    private void RebuildWaitInstruction()
    {
        // Clamped to at least 0.05 s. For example, a value of 0 or below gives 0.05 s, which is at
        // most 20 inspection refreshes per second.
        float seconds = Mathf.Max(0.05f, ModConfig.Hud.InfoUpdateInterval.Value);
        _cachedWait = new WaitForSeconds(seconds);
    }

    private static HudManager _instance;

    private GlobalInfoPanel _globalInfoPanel;
    private PrecisionInfoPanel _precisionInfoPanel;
    private PlacementInfoPanel _placementInfoPanel;
    private HoverInfoPanel _hoverInfoPanel;

    private Coroutine _inspectionCoroutine;
    private WaitForSeconds _cachedWait;
    /// <summary>
    /// Logs a missing crosshair once per missing streak. The flag resets once the crosshair is
    /// found.
    /// </summary>
    private bool _loggedMissingCrosshair;
}
