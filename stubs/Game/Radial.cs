// Stand-in for the game's radial menu (Valheim.UI): RadialBase opens a page (an IRadialConfig that
// fills it with elements), keeps the elements, runs an element's Interact, opens nested pages from
// group elements with a way back, and closes when its close predicate says so; RadialData holds the
// element templates that pages instantiate.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valheim.UI
{
    /// <summary>A page of the radial menu.</summary>
    public interface IRadialConfig
    {
        string LocalizedName { get; }
        void InitRadialConfig(RadialBase radial);
    }

    /// <summary>One slot of the radial.</summary>
    public class RadialMenuElement : MonoBehaviour
    {
        private Image m_iconImage;

        public string Name { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public Func<bool> CloseOnInteract { get; set; }
        public Func<bool> Interact { get; set; }

        /// <summary>The slot's icon image (a child of this element, made on first use).</summary>
        public Image m_icon
        {
            get
            {
                if (!m_iconImage || !m_iconImage.transform.IsChildOf(transform))
                {
                    var go = new GameObject("Icon", typeof(RectTransform));
                    go.layer = gameObject.layer;
                    go.transform.SetParent(transform, false);
                    m_iconImage = go.AddComponent<Image>();
                }

                return m_iconImage;
            }
        }
    }

    /// <summary>An element that opens a nested page.</summary>
    public class GroupElement : RadialMenuElement
    {
        public IRadialConfig m_page;
        public RadialBase m_radial;

        public void Init(IRadialConfig page, IRadialConfig parentPage, RadialBase radial)
        {
            m_page = page;
            m_radial = radial;
            Name = page != null ? page.LocalizedName : "";
            SubTitle = "";
            CloseOnInteract = () => false;
            Interact = () =>
            {
                m_radial.OpenChild(m_page);
                return true;
            };
        }
    }

    /// <summary>A slot left empty.</summary>
    public class EmptyElement : RadialMenuElement
    {
        public void Init()
        {
            Name = "";
            SubTitle = "";
            Interact = null;
            CloseOnInteract = null;
        }
    }

    /// <summary>The text shown in the middle of the radial.</summary>
    public class RadialElementInfo : MonoBehaviour
    {
        public TextMeshProUGUI m_title;
        public TextMeshProUGUI m_description;
    }

    /// <summary>Running open/close animations of the radial.</summary>
    public class RadialMenuAnimationManager
    {
        /// <summary>Finishes every running animation at once.</summary>
        public void EndAll()
        {
        }
    }

    /// <summary>The templates pages instantiate.</summary>
    public class RadialDataSO
    {
        public GroupElement GroupElement;
        public EmptyElement EmptyElement;
    }

    public static class RadialData
    {
        private static RadialDataSO s_so;

        /// <summary>Templates: components on inactive GameObjects, made again if destroyed.</summary>
        public static RadialDataSO SO
        {
            get
            {
                s_so ??= new RadialDataSO();
                if (!s_so.GroupElement)
                {
                    s_so.GroupElement = MakeTemplate<GroupElement>("GroupElement");
                }

                if (!s_so.EmptyElement)
                {
                    s_so.EmptyElement = MakeTemplate<EmptyElement>("EmptyElement");
                }

                return s_so;
            }
        }

        private static T MakeTemplate<T>(string name) where T : RadialMenuElement
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("UI");
            T element = go.AddComponent<T>();
            _ = element.m_icon;
            return element;
        }
    }

    public class RadialBase : MonoBehaviour
    {
        private readonly List<RadialMenuElement> m_elements = new List<RadialMenuElement>();
        private readonly List<IRadialConfig> m_pages = new List<IRadialConfig>();

        public Player m_localPlayerRef;
        public RadialElementInfo m_elementInfo;
        public RadialMenuAnimationManager m_animationManager = new RadialMenuAnimationManager();

        /// <summary>Seconds of input delay asked for (through OnInteractionDelay) when the radial closes.</summary>
        public float m_closeInputDelay = 0.2f;

        public Action<float> OnInteractionDelay { get; set; }
        public Func<bool> GetClose { get; set; }
        public bool Active { get; set; }
        public bool CanOpen { get; set; } = true;
        public bool ShouldAnimateIn { get; set; }

        /// <summary>True while the root page (not a nested one) is shown.</summary>
        public bool IsTopLevel => m_pages.Count <= 1;

        /// <summary>The elements of the shown page, in slot order.</summary>
        public IReadOnlyList<RadialMenuElement> Elements => m_elements;

        /// <summary>The shown page (null when closed).</summary>
        public IRadialConfig CurrentPage => m_pages.Count > 0 ? m_pages[m_pages.Count - 1] : null;

        public void Awake()
        {
            GetClose = DefaultClose;
            if (!m_elementInfo)
            {
                var info = new GameObject("ElementInfo", typeof(RectTransform));
                info.transform.SetParent(transform, false);
                m_elementInfo = info.AddComponent<RadialElementInfo>();
                var title = new GameObject("Title", typeof(RectTransform));
                title.transform.SetParent(info.transform, false);
                m_elementInfo.m_title = title.AddComponent<TextMeshProUGUI>();
                var description = new GameObject("Description", typeof(RectTransform));
                description.transform.SetParent(info.transform, false);
                m_elementInfo.m_description = description.AddComponent<TextMeshProUGUI>();
            }
        }

        /// <summary>Closes on the pad's back button or Escape.</summary>
        public static bool DefaultClose() => ZInput.GetButtonDown("JoyButtonB") || Input.GetKeyDown(KeyCode.Escape);

        public void LoadSettings()
        {
            m_closeInputDelay = 0.2f;
        }

        /// <summary>Clears pages, elements and the close predicate (back to DefaultClose).</summary>
        public void ResetAllVariables()
        {
            ClearElements();
            m_pages.Clear();
            GetClose = DefaultClose;
        }

        /// <summary>Opens a root page: the config builds the elements through ConstructRadial.</summary>
        public void Open(IRadialConfig config, RadialMenuElement parent)
        {
            if (config == null || !CanOpen)
            {
                return;
            }

            Active = true;
            m_localPlayerRef = Player.m_localPlayer;
            m_pages.Clear();
            m_pages.Add(config);
            ShowPage(config);
        }

        /// <summary>Opens a nested page on top of the current one (Back returns to the parent).</summary>
        public void OpenChild(IRadialConfig page)
        {
            if (page == null)
            {
                return;
            }

            m_pages.Add(page);
            ShowPage(page);
        }

        /// <summary>Goes back to the parent page; closes when already at the root.</summary>
        public void Back()
        {
            if (m_pages.Count <= 1)
            {
                Close();
                return;
            }

            m_pages.RemoveAt(m_pages.Count - 1);
            ShowPage(CurrentPage);
        }

        /// <summary>Replaces the elements with the given ones (parented under the radial and shown).</summary>
        public void ConstructRadial(List<RadialMenuElement> elements)
        {
            ClearElements();
            foreach (var element in elements)
            {
                if (!element)
                {
                    continue;
                }

                element.transform.SetParent(transform, false);
                element.gameObject.SetActive(true);
                m_elements.Add(element);
            }
        }

        /// <summary>
        /// Runs the element's Interact; closes when its CloseOnInteract says so, otherwise rebuilds
        /// the shown page so status texts refresh. False when there is no such element or it does
        /// nothing.
        /// </summary>
        public bool InteractWith(int index)
        {
            if (!Active || index < 0 || index >= m_elements.Count)
            {
                return false;
            }

            RadialMenuElement element = m_elements[index];
            if (!element || element.Interact == null)
            {
                return false;
            }

            Func<bool> closeOnInteract = element.CloseOnInteract;
            int depthBefore = m_pages.Count;
            bool handled = element.Interact();
            if (closeOnInteract != null && closeOnInteract())
            {
                Close();
            }
            else if (Active && m_pages.Count == depthBefore)
            {
                ShowPage(CurrentPage);
            }

            return handled;
        }

        /// <summary>
        /// The per-frame update: on a nested page the game's back input returns to the parent page;
        /// otherwise closes when GetClose returns true.
        /// </summary>
        public void UpdateRadial()
        {
            if (!Active)
            {
                return;
            }

            if (!IsTopLevel && DefaultClose())
            {
                Back();
            }
            else if (GetClose != null && GetClose())
            {
                Close();
            }
        }

        public void Close()
        {
            if (!Active)
            {
                return;
            }

            Active = false;
            ClearElements();
            m_pages.Clear();
            OnInteractionDelay?.Invoke(m_closeInputDelay);
        }

        public void InstantClose()
        {
            Close();
        }

        private void ShowPage(IRadialConfig page)
        {
            if (page == null)
            {
                return;
            }

            if (m_elementInfo && m_elementInfo.m_title)
            {
                m_elementInfo.m_title.text = page.LocalizedName;
            }

            page.InitRadialConfig(this);
        }

        private void ClearElements()
        {
            foreach (var element in m_elements)
            {
                if (element)
                {
                    element.gameObject.SetActive(false);
                    Destroy(element.gameObject);
                }
            }

            m_elements.Clear();
        }
    }
}
