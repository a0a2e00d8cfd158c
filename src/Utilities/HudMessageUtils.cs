/*
 * Posts a message to the top-left or center MessageHud slot, and silently does nothing while no
 * MessageHud instance exists.
 */
using UnityEngine;

namespace QuaraVel.Utilities;

public static class HudMessageUtils {
    public static void ShowTopLeft(string message) {
        if (MessageHud.instance)
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, message, 0, null, false, true);
    }

    public static void ShowCenter(string message) {
        if (MessageHud.instance)
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null, false, true);
    }
}
