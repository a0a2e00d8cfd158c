// Stand-in for the game's menus and text-entry windows: each answers whether it is open or has
// focus from a field the host may set (all closed by default).
using TMPro;
using UnityEngine;

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool m_hasFocus;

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

    /// <summary>
    /// Focus here is only the m_hasFocus field, unlike the game, where it follows the chat input
    /// field.
    /// </summary>
    public bool HasFocus() => m_hasFocus;
}

public class Console : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class InventoryGui : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class StoreGui : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Minimap : MonoBehaviour
{
    public static bool m_open;
    public static bool m_inTextInput;

    public static bool IsOpen() => m_open;

    public static bool InTextInput() => m_inTextInput;
}

public class PlayerCustomizaton : MonoBehaviour
{
    public static bool m_barberGuiVisible;

    public static bool IsBarberGuiVisible() => m_barberGuiVisible;
}

public class UnifiedPopup : MonoBehaviour
{
    private static UnifiedPopup s_instance;

    public TextMeshProUGUI bodyText;

    public static UnifiedPopup instance => s_instance;

    public void Awake()
    {
        s_instance = this;
    }

    public void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
