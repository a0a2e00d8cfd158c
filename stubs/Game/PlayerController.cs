// Stand-in for the game's PlayerController: the look settings (mouse and pad sensitivity, axis
// inversion) and whether the player takes game input this frame.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public static float m_mouseSens = 1f;
    public static float m_gamepadSens = 1f;
    public static bool m_invertMouse;
    public static bool m_invertCameraX;
    public static bool m_invertCameraY;

    private static float s_inputDelayUntil = float.NegativeInfinity;
    private static float s_inputDelaySetAt = float.NegativeInfinity;

    /// <summary>No game input for this many seconds from now.</summary>
    public static void SetTakeInputDelay(float delay)
    {
        s_inputDelayUntil = Mathf.Max(s_inputDelayUntil, Time.time + delay);
        s_inputDelaySetAt = Time.time;
    }

    /// <summary>Whether the player controls the character (walk and look) this frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TakeInput() => GameInputFree();

    /// <summary>False while an input delay runs or a menu, text field or the radial menu has the input.</summary>
    public static bool GameInputFree()
    {
        if (Time.time < s_inputDelaySetAt)
        {
            // The clock was reset (a new world): a delay from before no longer applies.
            s_inputDelayUntil = s_inputDelaySetAt = float.NegativeInfinity;
        }

        if (Time.time < s_inputDelayUntil)
        {
            return false;
        }

        if ((Chat.instance && Chat.instance.HasFocus()) || Console.IsVisible() || Menu.IsVisible() ||
            TextInput.IsVisible() || InventoryGui.IsVisible() || StoreGui.IsVisible() || Minimap.IsOpen() ||
            Hud.InRadial() || Hud.IsPieceSelectionVisible())
        {
            return false;
        }

        return true;
    }
}
