/*
 * Describes one slot of the build radial menu and turns it into the game's radial element on
 * demand. An entry is either an action entry, made by Toggle or OneShot, or a group entry that
 * opens a nested BuildRadialPage; the private constructor lets only the static factories create
 * entries. CreateElement clones the game's group element template and wires its interaction to
 * BuildInputRouter. It then hides the icon and adds a TextMeshPro label, and BuildRadialLabelTint
 * keeps that label's color in step with the hidden icon.
 */
using System;
using QuaraVel.Core.Input;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.UI;

namespace QuaraVel.Core.UI.Radial
{
    public sealed class BuildRadialEntry
    {
        // Side length of the square label box, centered on the element.
        private const float LabelSize = 160f;

        private readonly string _name;
        private readonly BuildAction _action;
        private readonly Func<string> _getStatus;
        /// <summary>
        /// Handed to the game as CloseOnInteract: Toggle and Group entries keep the menu open,
        /// while OneShot entries close it after interacting.
        /// </summary>
        private readonly Func<bool> _closeOnInteract;
        private readonly BuildRadialPage _page;

        /// <summary>
        /// Shared delegates, so every entry of a kind reuses the same instance.
        /// </summary>
        private static readonly Func<bool> CloseRadial = () => true;
        private static readonly Func<bool> KeepRadialOpen = () => false;

        private BuildRadialEntry(
            string name,
            BuildAction action,
            Func<string> getStatus,
            Func<bool> closeOnInteract,
            BuildRadialPage page)
        {
            _name = name;
            _action = action;
            _getStatus = getStatus;
            _closeOnInteract = closeOnInteract;
            _page = page;
        }

        /// <summary>
        /// A group counts as available when its page has any available entry; an action entry asks
        /// its BuildAction.
        /// </summary>
        public bool IsAvailable => _page == null ? _action.IsAvailable() : _page.HasAvailableEntries;

        public static BuildRadialEntry Toggle(string name, BuildAction action, Func<string> getStatus)
            => new BuildRadialEntry(name, action, getStatus, KeepRadialOpen, null);

        public static BuildRadialEntry OneShot(string name, BuildAction action, Func<string> getStatus = null)
            => new BuildRadialEntry(name, action, getStatus, CloseRadial, null);

        /// <summary>
        /// Group entries carry no action or status and take their name from the page.
        /// </summary>
        public static BuildRadialEntry Group(BuildRadialPage page)
            => new BuildRadialEntry(page.LocalizedName, null, null, KeepRadialOpen, page);

        public RadialMenuElement CreateElement(RadialBase radial, BuildRadialPage parentPage)
        {
            GroupElement element = UnityEngine.Object.Instantiate(RadialData.SO.GroupElement);
            if (_page != null)
            {
                element.Init(_page, parentPage, radial);
                AddLabel(element, radial, _name);
                return element;
            }

            BuildAction action = _action;
            // Status is read once, when the element is built. Example: name "Grid Snap" with
            // status "On" gives the label "Grid Snap\n<size=80%>On</size>"; with no status the
            // label is just the name.
            string status = _getStatus != null ? _getStatus() : null;
            element.Name = _name;
            element.SubTitle = status;
            element.CloseOnInteract = _closeOnInteract;
            // Routes the press through BuildInputRouter for the radial's local player and reports
            // the interaction as handled by returning true.
            element.Interact = () =>
            {
                BuildInputRouter.TryPress(action, radial.m_localPlayerRef);
                return true;
            };
            // The template icon is hidden and the added label takes its place.
            element.m_icon.gameObject.SetActive(false);
            AddLabel(element, radial, status != null ? _name + "\n<size=80%>" + status + "</size>" : _name);
            return element;
        }

        private static void AddLabel(RadialMenuElement element, RadialBase radial, string text)
        {
            var go = new GameObject("MBH_Label", typeof(RectTransform));
            // Built inactive so the text is fully configured before it is enabled.
            go.SetActive(false);
            go.layer = element.gameObject.layer;
            // Child of the element, not of its icon.
            var rect = (RectTransform)go.transform;
            rect.SetParent(element.transform, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(LabelSize, LabelSize);

            // Font and material are copied from the radial's title text so the label matches the
            // menu's text style.
            var reference = radial.m_elementInfo.m_title;
            var label = go.AddComponent<TextMeshProUGUI>();
            label.font = reference.font;
            label.fontSharedMaterial = reference.fontSharedMaterial;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.Center;
            label.enableAutoSizing = true;
            label.fontSizeMin = 14f;
            label.fontSizeMax = 26f;
            label.richText = true;
            // Not a raycast target, so the label does not intercept pointer hits meant for the
            // element.
            label.raycastTarget = false;
            label.text = text;

            // The label follows the icon's color, so it fades and dims with the slot.
            go.AddComponent<BuildRadialLabelTint>().Initialize(element.m_icon, label);
            go.SetActive(true);
        }
    }

    // Copies the slot icon's color onto the label every frame.
    public sealed class BuildRadialLabelTint : MonoBehaviour
    {
        private Image _icon;
        private TMPro.TextMeshProUGUI _label;

        public void Initialize(Image icon, TMPro.TextMeshProUGUI label)
        {
            _icon = icon;
            _label = label;
        }

        /// <summary>
        /// LateUpdate runs after the frame's Update calls, so it picks up icon color changes made
        /// during Update.
        /// </summary>
        private void LateUpdate() => _label.color = _icon.color;
    }
}
