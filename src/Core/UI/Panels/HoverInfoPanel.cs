using System;
using UnityEngine;
using QuaraVel.Configuration;
using QuaraVel.Core.Placement;
using QuaraVel.Utilities;

namespace QuaraVel.Core.UI.Panels;

/// <summary>
/// Inspection readouts for the piece under the crosshair: each row follows its own inspection flag.
///
/// The health row colors its current value and its <c>N%</c> readout by the same <see cref="Gradient"/>,
/// so the two stay visually bound; the stability row colors its percentage by its own gradient. Support is
/// read as <c>WearNTear.GetSupport()</c> over <c>WearNTear.GetMaxSupport()</c>.
/// </summary>
public sealed class HoverInfoPanel : HudPanelBase
{
    private readonly HudLabelRow _nameRow;
    private readonly HudLabelRow _healthRow;
    private readonly HudLabelRow _stabilityRow;
    private readonly HudLabelRow _rotationRow;
    private readonly HudLabelRow _quaternionRow;

    private PanelStateSnapshot _lastSnapshot;
    /// <summary>
    /// Reset to 0 on hide, so the first piece aimed at afterwards is treated as new.
    /// </summary>
    private int _lastPieceInstanceId;
    private bool _hasValidSnapshot;

    public HoverInfoPanel(Transform crosshairTransform)
        : base(crosshairTransform, "MBH_HoverInfoPanel", ModConfig.Hud.HoverPanelLayout)
    {
        _nameRow = Panel.AddRow("Piece ◈:", true);
        _healthRow = Panel.AddRow("Health ♡:", false);
        _stabilityRow = Panel.AddRow("Stability ☖:", false);
        _rotationRow = Panel.AddRow("Rotation ⦿:", true);
        _quaternionRow = Panel.AddRow("Quaternion ⌘:", true);

        // Bottom-center anchors and pivot on the crosshair.
        Panel.SetAnchors(
            new Vector2(0.5f, 0f),
            new Vector2(0.5f, 0f),
            new Vector2(0.5f, 0f));

        SubscribeFieldEvents();

        Panel.SetActive(false);
    }

    public void Refresh(Player localPlayer)
    {
        bool showName = ModConfig.Hud.ShowHoverName.Value;
        bool showPrefab = ModConfig.Hud.ShowHoverPrefab.Value;
        bool showHealth = ModConfig.Hud.ShowHoverHealth.Value;
        bool showSupport = ModConfig.Hud.ShowHoverSupport.Value;
        bool showEuler = ModConfig.Hud.ShowHoverEuler.Value;
        bool showQuaternion = ModConfig.Hud.ShowHoverQuaternion.Value;

        bool anyFieldVisible = showName || showPrefab || showHealth
            || showSupport || showEuler || showQuaternion;

        // Every gating check shares one early branch: hide and drop the cache.
        if (!ModConfig.Hud.HoverPanelLayout.Show.Value
            || !anyFieldVisible
            || (ModConfig.General.RequireHammerForHoverInspection.Value
                && !localPlayer.InPlaceMode()))
        {
            SetActive(false);
            return;
        }

        Piece aimed = BuildReachService.GetAimedPiece(localPlayer, enforceBuildReach: false);

        // Unity's bool conversion treats a destroyed piece as missing. Pieces without WearNTear
        // have no health or support to show, so the panel hides.
        if (!aimed || !aimed.TryGetComponent(out WearNTear wearNTear))
        {
            SetActive(false);
            return;
        }

        // A new piece: drop the cached snapshot and width.
        int instanceId = aimed.GetInstanceID();
        // Resetting the width lets the panel shrink to fit a piece with a shorter name.
        if (instanceId != _lastPieceInstanceId)
        {
            _lastPieceInstanceId = instanceId;
            _hasValidSnapshot = false;
            Panel.ResetClampedWidth();
        }

        // Calls Panel directly: the override only does extra work when hiding.
        Panel.SetActive(true);

        // Every value the rows display, captured with the flag that decides whether it is shown at all:
        // a hidden row's source is unobservable to the player, so it must not be able to force a rebuild.
        int visibleRowsMask = (showName ? 1 : 0) | (showPrefab ? 2 : 0) | (showHealth ? 4 : 0)
            | (showSupport ? 8 : 0) | (showEuler ? 16 : 0) | (showQuaternion ? 32 : 0);

        // Defaults used when health is hidden: zero values and a full ratio, which keep the
        // snapshot constant.
        float maxHealth = 0f;
        float currentHealth = 0f;
        float healthRatio = 1f;
        if (showHealth)
        {
            maxHealth = wearNTear.m_health;
            // Current health is read from the ZDO with m_health as the fallback. A missing or
            // invalid net view shows the piece at full health.
            currentHealth = wearNTear.m_nview && wearNTear.m_nview.IsValid()
                ? wearNTear.m_nview.GetZDO().GetFloat(ZDOVars.s_health, maxHealth)
                : maxHealth;
            // For example, 300 of 1000 gives 0.3. A max of 0 or less reads as full. The clamp caps
            // current health above max at 100% and negative health at 0%.
            healthRatio = maxHealth > 0f ? Mathf.Clamp01(currentHealth / maxHealth) : 1f;
        }

        float supportRatio = 1f;
        if (showSupport)
        {
            float maxSupport = wearNTear.GetMaxSupport();
            // For example, support 40 of max 160 gives 0.25. A max of 0 or less reads as fully
            // stable.
            supportRatio = maxSupport > 0f
                ? Mathf.Clamp01(wearNTear.GetSupport() / maxSupport)
                : 1f;
        }

        // The transform is read only when a rotation row is shown.
        Quaternion rotation = showEuler || showQuaternion ? aimed.transform.rotation : Quaternion.identity;
        Vector3 eulerRotation = showEuler ? rotation.eulerAngles : Vector3.zero;

        // Values are stored rounded, so only changes visible in the text cause a rebuild. For
        // example, support 0.456 and 0.46 both store 46.
        PanelStateSnapshot snapshot = new(
            instanceId,
            visibleRowsMask,
            showHealth ? QuantizeHealth(currentHealth) : 0,
            showHealth ? QuantizeHealth(maxHealth) : 0,
            showSupport ? Mathf.RoundToInt(supportRatio * 100f) : 0,
            showEuler ? HudTheme.QuantizeEuler(eulerRotation) : Vector3Int.zero,
            showQuaternion
                ? HudTheme.QuantizeQuaternion(rotation)
                : default,
            HudTheme.ThemeVersion);

        if (_hasValidSnapshot && snapshot.Equals(_lastSnapshot))
        {
            return;
        }

        _lastSnapshot = snapshot;
        _hasValidSnapshot = true;

        _nameRow.SetActive(showName || showPrefab);
        if (showName || showPrefab)
        {
            _nameRow.SetValue(PieceUtils.FormatPanelName(aimed, showName, showPrefab));
        }

        _healthRow.SetActive(showHealth);
        if (showHealth)
        {
            // One gradient colors the current value and the percentage readout, so they read as a
            // single signal.
            string ratioHex = ColorUtility.ToHtmlStringRGB(HudTheme.HealthPercentGradient.Evaluate(healthRatio));
            // "0%" multiplies by 100 and rounds: a ratio of 0.3 renders as "30%".
            _healthRow.SetValue($"<color=#{ratioHex}>{FormatHealth(currentHealth)}</color>"
                + $"{HudTheme.SlashSeparator}"
                + $"<color={HudTheme.MaxHealthHex}>{FormatHealth(maxHealth)}</color> "
                + HudTheme.Measure(
                    $"<color=#{ratioHex}>{healthRatio:0%}</color>"));
        }

        _stabilityRow.SetActive(showSupport);
        if (showSupport)
        {
            string stabilityHex = ColorUtility.ToHtmlStringRGB(HudTheme.StabilityPercentGradient.Evaluate(supportRatio));
            _stabilityRow.SetValue(
                $"<color=#{stabilityHex}>{supportRatio:0%}</color>");
        }

        _rotationRow.SetActive(showEuler);
        if (showEuler)
        {
            _rotationRow.SetValue(HudTheme.FormatEuler(eulerRotation));
        }

        _quaternionRow.SetActive(showQuaternion);
        if (showQuaternion)
        {
            _quaternionRow.SetValue(HudTheme.FormatQuaternion(rotation));
        }

        // After the row set is done: the panel catches up with this frame's actual content.
        Panel.UpdateClampedWidth();
    }

    public override void SetActive(bool active)
    {
        if (!active)
        {
            // Drop the cache and the clamped width.
            _lastPieceInstanceId = 0;
            // Hiding clears the piece id, the snapshot and the width together, so showing again
            // always starts a fresh layout.
            _hasValidSnapshot = false;
            Panel.ResetClampedWidth();
        }

        base.SetActive(active);
    }

    public override void Destroy()
    {
        UnsubscribeFieldEvents();
        base.Destroy();
    }

    protected override void OnFontSizeChanged()
    {
        // Text sizes changed, so the next frame rebuilds even when the snapshot values match.
        _hasValidSnapshot = false;
    }

    // -- Format helpers
    /// <summary>
    /// Clamps health into int range before rounding, so a value pushed past it by a patch or another mod
    /// cannot wrap.
    /// </summary>
    private static int QuantizeHealth(float health)
        => Mathf.RoundToInt(Mathf.Clamp(health, -2e9f, 2e9f));

    /// <summary>
    /// "N0" is right for ordinary piece health, but any value past 1e9 would render as a 10-digit
    /// fixed-point number. Past that magnitude the general format switches to scientific notation.
    /// </summary>
    private static string FormatHealth(float health)
        => health.ToString(Mathf.Abs(health) > 1e9f ? "G5" : "N0");

    // -- Field-config event wiring
    //
    // Visibility toggles invalidate the cached snapshot and width.
    private void SubscribeFieldEvents()
    {
        ModConfig.Hud.ShowHoverName.SettingChanged += OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverPrefab.SettingChanged += OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverHealth.SettingChanged += OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverSupport.SettingChanged += OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverEuler.SettingChanged += OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverQuaternion.SettingChanged += OnFieldVisibilityChanged;
    }

    private void UnsubscribeFieldEvents()
    {
        ModConfig.Hud.ShowHoverName.SettingChanged -= OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverPrefab.SettingChanged -= OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverHealth.SettingChanged -= OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverSupport.SettingChanged -= OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverEuler.SettingChanged -= OnFieldVisibilityChanged;
        ModConfig.Hud.ShowHoverQuaternion.SettingChanged -= OnFieldVisibilityChanged;
    }

    /// <summary>
    /// A field that becomes visible again needs its full width, so the next frame lays out from
    /// scratch.
    /// </summary>
    private void OnFieldVisibilityChanged(object sender, EventArgs eventArgs)
    {
        // A shown field brings its full width back: next frame lays out from scratch.
        _hasValidSnapshot = false;
        Panel.ResetClampedWidth();
    }

    private readonly struct PanelStateSnapshot : IEquatable<PanelStateSnapshot>
    {
        public PanelStateSnapshot(
            int instanceId,
            int visibleRowsMask,
            int currentHealthRounded,
            int maxHealthRounded,
            int supportPercentRounded,
            Vector3Int quantizedEuler,
            HudTheme.QuantizedQuaternion quantizedRotation,
            int themeVersion)
        {
            InstanceId = instanceId;
            VisibleRowsMask = visibleRowsMask;
            CurrentHealthRounded = currentHealthRounded;
            MaxHealthRounded = maxHealthRounded;
            SupportPercentRounded = supportPercentRounded;
            QuantizedEuler = quantizedEuler;
            QuantizedRotation = quantizedRotation;
            ThemeVersion = themeVersion;
        }

        public readonly int InstanceId;
        public readonly int VisibleRowsMask;
        public readonly int CurrentHealthRounded;
        public readonly int MaxHealthRounded;
        public readonly int SupportPercentRounded;
        public readonly Vector3Int QuantizedEuler;
        public readonly HudTheme.QuantizedQuaternion QuantizedRotation;
        public readonly int ThemeVersion;

        public bool Equals(PanelStateSnapshot other)
            => InstanceId == other.InstanceId
               && VisibleRowsMask == other.VisibleRowsMask
               && CurrentHealthRounded == other.CurrentHealthRounded
               && MaxHealthRounded == other.MaxHealthRounded
               && SupportPercentRounded == other.SupportPercentRounded
               && QuantizedEuler.Equals(other.QuantizedEuler)
               && QuantizedRotation.Equals(other.QuantizedRotation)
               && ThemeVersion == other.ThemeVersion;
    }
}
