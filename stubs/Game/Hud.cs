// Stand-in for the game's HUD: Hud (crosshair, hovered piece health bar, build menu, radial menu),
// its build-menu component, and MessageHud (on-screen messages, recorded for the host to print).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public RectTransform m_rootObject;
    public RectTransform m_crosshair;
    public RectTransform m_pieceHealthRoot;

    public RadialBase m_radialMenu;
    public HudBuildUi m_buildUi;

    static Hud()
    {
        Game.RegisterHostDriven();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        if (!m_rootObject)
        {
            m_rootObject = MakeChild("HudRoot", transform);
        }

        if (!m_crosshair)
        {
            m_crosshair = MakeChild("Crosshair", m_rootObject);
        }

        if (!m_pieceHealthRoot)
        {
            m_pieceHealthRoot = MakeChild("PieceHealth", m_crosshair);
            m_pieceHealthRoot.gameObject.SetActive(false);
        }

        if (!m_buildUi)
        {
            m_buildUi = MakeChild("BuildHud", m_rootObject).gameObject.AddComponent<HudBuildUi>();
        }

        if (!m_radialMenu)
        {
            m_radialMenu = MakeChild("RadialMenu", m_rootObject).gameObject.AddComponent<RadialBase>();
        }
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>The host's per-frame HUD pass: crosshair and hover bar, then the radial menu.</summary>
    public void Update()
    {
        Player player = Player.m_localPlayer;
        UpdateCrosshair(player, Time.deltaTime);
        if (m_radialMenu)
        {
            m_radialMenu.UpdateRadial();
        }
    }

    /// <summary>Shows the health bar of the piece the player hovers with a build tool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float dt)
    {
        Piece hovering = player && !player.IsDead() && player.InPlaceMode() ? player.m_hoveringPiece : null;
        WearNTear wear = hovering ? hovering.GetComponent<WearNTear>() : null;
        if (m_pieceHealthRoot)
        {
            bool show = wear;
            if (m_pieceHealthRoot.gameObject.activeSelf != show)
            {
                m_pieceHealthRoot.gameObject.SetActive(show);
            }
        }
    }

    /// <summary>True while the radial menu is open.</summary>
    public static bool InRadial() => instance && instance.m_radialMenu && instance.m_radialMenu.Active;

    /// <summary>True while the build piece menu is open.</summary>
    public static bool IsPieceSelectionVisible() => instance && instance.m_buildUi && instance.m_buildUi.m_visible;

    private static RectTransform MakeChild(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }
}

/// <summary>The HUD's build piece menu.</summary>
public class HudBuildUi : MonoBehaviour
{
    /// <summary>True while the piece menu is open.</summary>
    public bool m_visible;

    /// <summary>True while its search field has focus.</summary>
    public bool m_searchFieldFocused;

    public bool SearchFieldFocused => m_searchFieldFocused;

    public void UpdatePieceSelection(Piece piece)
    {
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    /// <summary>One shown message.</summary>
    public struct Message
    {
        public MessageType Type;
        public string Text;
    }

    public static MessageHud instance;

    /// <summary>Every message shown, oldest first.</summary>
    public List<Message> m_messages = new List<Message>();

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>Records the message (localized when asked).</summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showOnce = false, bool localize = true)
    {
        string shownText = localize ? Localization.instance.Localize(text) : text;
        if (showOnce)
        {
            foreach (var shown in m_messages)
            {
                if (shown.Type == type && shown.Text == shownText)
                {
                    return;
                }
            }
        }

        m_messages.Add(new Message
        {
            Type = type,
            Text = shownText
        });
    }
}
