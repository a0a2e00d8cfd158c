/*
 * Wraps one HudPanelView, giving subclasses a font-size hook and overridable show and destroy
 * steps.
 */
using QuaraVel.Configuration;
using System;
using UnityEngine;

namespace QuaraVel.Core.UI;

/// <summary>
///     Base class defining shared lifecycle logic for HUD layout groups.
/// </summary>
public abstract class HudPanelBase
{
    protected HudPanelBase(Transform parentTransform, string panelName, PanelLayoutSettings layoutSettings)
    {
        // The hide callback goes through the virtual SetActive, so a subclass override also runs
        // when the view hides itself.
        Panel = new HudPanelView(parentTransform, panelName, layoutSettings, OnFontSizeChanged, () => SetActive(false));
    }

    public virtual void SetActive(bool active)
    {
        Panel.SetActive(active);
    }

    public virtual void Destroy()
    {
        Panel.Destroy();
    }

    protected HudPanelView Panel { get; }

    protected virtual void OnFontSizeChanged()
    {
    }
}
