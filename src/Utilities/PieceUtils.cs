/*
 * Builds readable piece names and writes transform poses only on change.
 */
using System;
using UnityEngine;
namespace QuaraVel.Utilities;

public static class PieceUtils {
    public static string GetDisplayName(Piece piece) {
        // An empty piece name falls back to the prefab name.
        return !string.IsNullOrEmpty(piece.m_name)
            ? Localization.instance.Localize(piece.m_name)
            : Utils.GetPrefabName(piece.gameObject);
    }

    /// <summary>
    /// With both flags set the result reads as display name followed by the prefab name in
    /// parentheses; showName off gives the prefab name alone.
    /// </summary>
    public static string FormatPanelName(Piece piece, bool showName, bool showPrefab) {
        var prefabName = Utils.GetPrefabName(piece.gameObject);
        if (!showName) return prefabName;
        var displayName = GetDisplayName(piece);
        return showPrefab ? displayName + " (" + prefabName + ")" : displayName;
    }

    /// <summary>
    ///     Only write the transform pose when it actually changed.
    /// </summary>
    public static void SetPoseIfChanged(Transform targetTransform, Vector3 position, Quaternion rotation) {
        // Position and rotation are compared separately, so an unchanged part is never reassigned.
        if (targetTransform.position != position) targetTransform.position = position;
        if (!targetTransform.rotation.Equals(rotation)) targetTransform.rotation = rotation;
    }

}
