/*
 * Builds and maintains a Unity UI panel that shows rows of right-aligned labels beside
 * left-aligned values, in two vertical columns inside a horizontal layout, with an optional header
 * above it and a rounded, sliced background sprite shared by every panel. The constructor creates
 * the object tree, places the panel and subscribes to config and theme change events. Callers then
 * add rows with AddRow, fill the returned rows' text, and call Destroy to detach the handlers and
 * remove the objects. Column widths only grow: UpdateClampedWidth and ObserveSampleWidths raise
 * each column's minimum width, so the panel does not shrink as values change, until
 * ResetClampedWidth or a font size change clears them. The shared sprite is cached statically and
 * released by Cleanup.
 */
using System;
using System.Collections.Generic;

using QuaraVel.Configuration;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace QuaraVel.Core.UI
{
    // Layout and HUD-presentation code belongs to UI.
    public sealed class HudPanelView
    {
        private const int RoundedSpriteSize = 64;
        /// <summary>
        /// Works out to 24 for a 64-pixel texture. It is used both as the anti-aliased corner
        /// radius and as the sprite's nine-slice border, so the drawn corners are exactly the part
        /// kept unstretched.
        /// </summary>
        private const int RoundedSpriteCornerRadius = RoundedSpriteSize * 3 / 8;

        /// <summary>
        /// Created once by GetOrCreateRoundedSprite and reused by all panels. It outlives any
        /// single panel and is freed only by Cleanup.
        /// </summary>
        private static Sprite _cachedRoundedSprite;

        private readonly PanelLayoutSettings _layoutSettings;
        private readonly Action _onFontSizeChanged;
        private readonly Action _onDeactivated;
        private readonly GameObject _panelRoot;
        private readonly RectTransform _rootRect;
        private readonly Image _backgroundImage;
        private readonly HorizontalLayoutGroup _horizontalLayout;
        private readonly RectTransform _leftColumnRect;
        private readonly RectTransform _rightColumnRect;
        private readonly VerticalLayoutGroup _leftLayout;
        private readonly VerticalLayoutGroup _rightLayout;
        private readonly LayoutElement _leftLayoutElement;
        private readonly LayoutElement _rightLayoutElement;
        private readonly List<HudLabelRow> _rows = new List<HudLabelRow>();

        private TextMeshProUGUI _floatingHeader;
        /// <summary>
        /// Largest label width measured since the last reset. The left column's minWidth is raised
        /// to it and never lowered here, which stops the panel from shrinking frame to frame.
        /// </summary>
        private float _maxObservedLeftWidth;
        private float _maxObservedRightWidth;
        private int _currentFontSize;
        /// <summary>
        /// Makes Destroy run only once, so a second call neither unsubscribes again nor destroys
        /// the root again.
        /// </summary>
        private bool _isDestroyed;

        public HudPanelView(
            Transform parentTransform,
            string panelName,
            PanelLayoutSettings layoutSettings,
            Action onFontSizeChanged = null,
            Action onDeactivated = null)
        {
            _layoutSettings = layoutSettings;
            _onFontSizeChanged = onFontSizeChanged;
            _onDeactivated = onDeactivated;
            // The starting font size is read before any label exists, because CreateLabel and
            // AddRow size from this field.
            _currentFontSize = layoutSettings.FontSize.Value;

            Color initialBackground = layoutSettings.BackgroundColor.Value;
            _panelRoot = new GameObject(panelName, typeof(RectTransform));
            _panelRoot.transform.SetParent(parentTransform, false);
            _rootRect = (RectTransform)_panelRoot.transform;
            // A zero size is only the start. The ContentSizeFitter added below resizes the root to
            // the layout's preferred size.
            _rootRect.sizeDelta = Vector2.zero;

            _backgroundImage = _panelRoot.AddComponent<Image>();
            _backgroundImage.sprite = GetOrCreateRoundedSprite();
            _backgroundImage.type = Image.Type.Sliced;
            _backgroundImage.color = initialBackground;
            _backgroundImage.raycastTarget = false;
            // A colour with alpha at or below 0.001 turns the Image off rather than drawing an
            // invisible quad. The same rule is kept in SetBackground.
            _backgroundImage.enabled = ModConfig.Hud.ShowInfoPanelBackground.Value && initialBackground.a > 0.001f;

            _horizontalLayout = _panelRoot.AddComponent<HorizontalLayoutGroup>();
            _horizontalLayout.spacing = 8f;
            _horizontalLayout.childAlignment = TextAnchor.UpperLeft;
            _horizontalLayout.childForceExpandWidth = false;
            // Forcing height expansion gives both columns the full panel height. Together with the
            // identical row heights, this keeps each label level with its value.
            _horizontalLayout.childForceExpandHeight = true;
            _horizontalLayout.childControlWidth = true;
            _horizontalLayout.childControlHeight = true;
            // Adds 10 pixels of padding on the left and right and 8 on the top and bottom. With
            // the 8-pixel spacing, a panel with 100 and 60 pixel columns comes out 10+100+8+60+10
            // = 188 wide.
            _horizontalLayout.padding = new RectOffset(10, 10, 8, 8);

            ContentSizeFitter sizeFitter = _panelRoot.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            (RectTransform leftRect, VerticalLayoutGroup leftLayout, LayoutElement leftLayoutElement) = CreateColumn("LeftColumn");
            // The left column is created first, so it comes first among the root's children and
            // the horizontal layout puts labels left of values.
            _leftColumnRect = leftRect;
            _leftLayout = leftLayout;
            _leftLayoutElement = leftLayoutElement;
            (RectTransform rightRect, VerticalLayoutGroup rightLayout, LayoutElement rightLayoutElement) = CreateColumn("RightColumn");
            _rightColumnRect = rightRect;
            _rightLayout = rightLayout;
            _rightLayoutElement = rightLayoutElement;

            SetPosition(_layoutSettings.Offset);
            // Subscribing last means no handler can run before every field it touches is assigned.
            SubscribeLayoutEvents();
        }

        /// <summary>
        /// Frees the shared texture and sprite, then clears the cache so the next panel built
        /// creates them again. Both were created with HideAndDontSave, so Unity does not unload
        /// them with scenes.
        /// </summary>
        public static void Cleanup()
        {
            if (_cachedRoundedSprite)
            {
                if (_cachedRoundedSprite.texture)
                {
                    UnityEngine.Object.Destroy(_cachedRoundedSprite.texture);
                }

                UnityEngine.Object.Destroy(_cachedRoundedSprite);
                _cachedRoundedSprite = null;
            }
        }

        public void Destroy()
        {
            // Unity's Destroy is deferred to the end of the frame, so this flag, not the root's
            // state, is what stops repeated calls.
            if (_isDestroyed)
            {
                return;
            }

            _isDestroyed = true;
            // Handlers are detached before the root goes away, so later config or theme changes
            // stop calling into this panel. The handlers that stay also check the root and return
            // once it is gone.
            UnsubscribeLayoutEvents();
            if (_panelRoot)
            {
                UnityEngine.Object.Destroy(_panelRoot);
            }
        }

        /// <summary>
        /// A row is a label object in the left column and a value object in the right column. Both
        /// get the same fixed height, so rows stay level only while their heights are changed
        /// together, as SetFontSize does. The value starts empty.
        /// </summary>
        public HudLabelRow AddRow(string labelText = "", bool isSecondaryValue = false)
        {
            TextMeshProUGUI labelComponent = CreateLabel(_leftColumnRect, "Label");
            labelComponent.alignment = TextAlignmentOptions.Right;
            labelComponent.color = HudTheme.LabelColor;
            labelComponent.text = labelText;

            TextMeshProUGUI valueComponent = CreateLabel(_rightColumnRect, "Value");
            valueComponent.alignment = TextAlignmentOptions.Left;
            valueComponent.color = isSecondaryValue ? HudTheme.SecondaryValueColor : HudTheme.PrimaryValueColor;
            valueComponent.text = string.Empty;

            // Row height is 1.35 times the font size. For example, a font size of 20 gives rows 27
            // pixels tall.
            float initialRowHeight = _currentFontSize * 1.35f;

            LayoutElement leftLayoutElement = labelComponent.gameObject.AddComponent<LayoutElement>();
            ApplyRowHeight(leftLayoutElement, initialRowHeight);

            LayoutElement rightLayoutElement = valueComponent.gameObject.AddComponent<LayoutElement>();
            ApplyRowHeight(rightLayoutElement, initialRowHeight);

            HudLabelRow row = new HudLabelRow(
                labelComponent,
                valueComponent,
                leftLayoutElement,
                rightLayoutElement,
                isSecondaryValue);
            // The list keeps every row for font, theme and width updates. Rows are never removed
            // from it.
            _rows.Add(row);
            return row;
        }

        /// <summary>
        /// Sets the root anchors and pivot, then matches the vertical alignment of the columns and
        /// rows to the pivot's vertical side.
        /// </summary>
        public void SetAnchors(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
        {
            _rootRect.anchorMin = anchorMin;
            _rootRect.anchorMax = anchorMax;
            _rootRect.pivot = pivot;

            // Only the y pivot follows the root. The x pivot stays 0 so the columns keep growing
            // rightward from their left edge.
            _leftColumnRect.pivot = new Vector2(0f, pivot.y);
            _rightColumnRect.pivot = new Vector2(0f, pivot.y);

            // The pivot's y picks the alignment. For example, 0.1 gives LowerLeft, 0.5 gives
            // MiddleLeft and 0.9 gives UpperLeft, so a panel anchored low grows upward.
            TextAnchor childAlignment =
                pivot.y <= 0.25f ? TextAnchor.LowerLeft :
                pivot.y >= 0.75f ? TextAnchor.UpperLeft :
                TextAnchor.MiddleLeft;

            _horizontalLayout.childAlignment = childAlignment;
            _leftLayout.childAlignment = childAlignment;
            _rightLayout.childAlignment = childAlignment;
        }

        /// <summary>
        /// The header label is created on first use and reused after that. Each call re-applies the
        /// theme colour and the text.
        /// </summary>
        public void SetFloatingHeader(string title)
        {
            if (!_floatingHeader)
            {
                _floatingHeader = CreateLabel(_rootRect, "FloatingHeader");
                _floatingHeader.alignment = TextAlignmentOptions.Center;
                _floatingHeader.fontSize = _currentFontSize + 2f;
                LayoutElement layoutElement = _floatingHeader.gameObject.AddComponent<LayoutElement>();
                // Ignoring layout keeps the header out of the horizontal layout, so it is not
                // treated as a third column and does not change the fitted size.
                layoutElement.ignoreLayout = true;

                RectTransform headerRect = _floatingHeader.rectTransform;
                // Anchors stretch across the root's top edge. The bottom pivot with a y of 16
                // places the header's bottom edge 16 pixels above the panel.
                headerRect.anchorMin = new Vector2(0.0f, 1.0f);
                headerRect.anchorMax = new Vector2(1.0f, 1.0f);
                headerRect.pivot = new Vector2(0.5f, 0.0f);
                headerRect.anchoredPosition = new Vector2(0.0f, 16.0f);
            }

            _floatingHeader.color = HudTheme.HeaderColor;
            _floatingHeader.text = $"<b><u>{title}</u></b>";
            // A null or empty title hides the header instead of destroying it. The markup-only
            // text is still assigned but not shown.
            _floatingHeader.gameObject.SetActive(!string.IsNullOrEmpty(title));
        }

        public void SetBackground(bool visible, Color backgroundColor)
        {
            if (!_panelRoot)
            {
                return;
            }

            _backgroundImage.color = backgroundColor;
            // Hidden when the caller asks for no background, or when the colour is fully
            // transparent by the 0.001 alpha threshold.
            _backgroundImage.enabled = visible && backgroundColor.a > 0.001f;
        }

        public void SetActive(bool active)
        {
            if (!_panelRoot)
            {
                return;
            }

            // Changes the active state only when it differs from the current one.
            if (_panelRoot.activeSelf != active)
            {
                _panelRoot.SetActive(active);
            }
        }

        /// <summary>
        /// Measures sample strings with row 0's label and value components, which share the font
        /// and size of every row. Callers can use this to reserve room for the widest expected text
        /// before it appears. It does nothing when no rows exist.
        /// </summary>
        public void ObserveSampleWidths(string sampleLabel, string sampleValue)
        {
            if (_rows.Count == 0)
            {
                return;
            }

            // An empty or null sample measures as 0, which can never raise the stored maximum, so
            // that column is left as it is.
            float sampleLabelWidth = string.IsNullOrEmpty(sampleLabel)
                ? 0.0f
                : _rows[0].Label.GetPreferredValues(sampleLabel).x;
            float sampleValueWidth = string.IsNullOrEmpty(sampleValue)
                ? 0.0f
                : _rows[0].Value.GetPreferredValues(sampleValue).x;
            ApplyObservedWidths(sampleLabelWidth, sampleValueWidth);
        }

        /// <summary>
        /// Measures the current text of every row whose label object is active and takes the widest
        /// label and the widest value. Those widths can only raise the columns' minimum widths,
        /// never lower them.
        /// </summary>
        public void UpdateClampedWidth()
        {
            float frameLeftWidth = 0.0f;
            float frameRightWidth = 0.0f;
            for (int rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
            {
                HudLabelRow row = _rows[rowIndex];
                // Rows with an inactive label are skipped, so hidden rows do not widen the panel.
                if (!row.Label.gameObject.activeSelf)
                {
                    continue;
                }

                frameLeftWidth = Mathf.Max(frameLeftWidth, row.Label.GetPreferredValues(row.Label.text).x);
                frameRightWidth = Mathf.Max(frameRightWidth, row.Value.GetPreferredValues(row.Value.text).x);
            }

            ApplyObservedWidths(frameLeftWidth, frameRightWidth);
        }

        /// <summary>
        /// Clears both stored maxima and minimum widths so the columns fall back to their content's
        /// width. Later measurements then start from zero.
        /// </summary>
        public void ResetClampedWidth()
        {
            _maxObservedLeftWidth = 0.0f;
            _maxObservedRightWidth = 0.0f;
            // The stored maxima are cleared even after destruction, but the layout elements are
            // touched only while the root exists.
            if (_panelRoot)
            {
                _leftLayoutElement.minWidth = 0.0f;
                _rightLayoutElement.minWidth = 0.0f;
            }
        }

        /// <summary>
        /// Setting min and preferred to the same value, with no flexible height, fixes the row at
        /// exactly that height in the column layout.
        /// </summary>
        private static void ApplyRowHeight(LayoutElement layoutElement, float rowHeight)
        {
            layoutElement.minHeight = rowHeight;
            layoutElement.preferredHeight = rowHeight;
            layoutElement.flexibleHeight = 0.0f;
        }

        private static Sprite GetOrCreateRoundedSprite()
        {
            if (_cachedRoundedSprite)
            {
                return _cachedRoundedSprite;
            }

            // A 64 by 64 RGBA texture without mipmaps. Clamp wrapping keeps bilinear filtering
            // from bleeding one edge's colour into the opposite edge.
            Texture2D texture = new Texture2D(RoundedSpriteSize, RoundedSpriteSize, TextureFormat.RGBA32, false)
            {
                name = "MBH_RoundedPanelBackground",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave
            };

            // Every pixel is white, and only alpha is computed. The Image colour then tints the
            // sprite to the background colour.
            Color[] pixels = new Color[RoundedSpriteSize * RoundedSpriteSize];
            // Each pixel's distance is taken to the nearest point of the inner square 24..39, so the
            // edges stay straight and only the four 24-pixel corner regions become rounded.
            int insetMax = RoundedSpriteSize - 1 - RoundedSpriteCornerRadius;
            for (int y = 0; y < RoundedSpriteSize; y++)
            {
                for (int x = 0; x < RoundedSpriteSize; x++)
                {
                    // For pixels along an edge or in the middle, clamping leaves one or both
                    // offsets at 0, so the distance is measured straight to the inner square.
                    float clampedX = Mathf.Clamp(x, RoundedSpriteCornerRadius, insetMax);
                    float clampedY = Mathf.Clamp(y, RoundedSpriteCornerRadius, insetMax);
                    float dx = x - clampedX;
                    float dy = y - clampedY;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    // The edge gets one pixel of anti-aliasing. Distance 19 gives alpha 1, 24
                    // gives 0.5 and 24.5 or more gives 0, so the far corner pixel (0,0), about
                    // 33.9 away, is transparent.
                    float alpha = Mathf.Clamp01(RoundedSpriteCornerRadius - distance + 0.5f);
                    pixels[y * RoundedSpriteSize + x] = new Color(1.0f, 1.0f, 1.0f, alpha);
                }
            }

            texture.SetPixels(pixels);
            // Apply uploads the pixel array to the GPU. Without it, the sprite would draw the
            // texture's old contents.
            texture.Apply();

            float corner = RoundedSpriteCornerRadius;
            // The four 24-pixel borders make a sliced Image stretch only the middle, so the
            // corners keep their radius at any panel size. The 100 is pixels per unit, and
            // FullRect mesh type keeps the quad layout that slicing uses.
            _cachedRoundedSprite = Sprite.Create(
                texture,
                new Rect(0.0f, 0.0f, RoundedSpriteSize, RoundedSpriteSize),
                new Vector2(0.5f, 0.5f),
                100.0f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(corner, corner, corner, corner));
            _cachedRoundedSprite.name = "MBH_RoundedPanelSprite";
            _cachedRoundedSprite.hideFlags = HideFlags.HideAndDontSave;
            return _cachedRoundedSprite;
        }

        /// <summary>
        /// Creates one column under the root with a vertical layout of 6-pixel spacing. Its
        /// LayoutElement is returned so ApplyObservedWidths and ResetClampedWidth can set the
        /// column's minimum width.
        /// </summary>
        private (RectTransform rect, VerticalLayoutGroup layout, LayoutElement layoutElement) CreateColumn(string columnName)
        {
            GameObject columnObject = new GameObject(columnName, typeof(RectTransform));
            columnObject.transform.SetParent(_rootRect, false);
            RectTransform columnRect = (RectTransform)columnObject.transform;
            columnRect.sizeDelta = Vector2.zero;

            VerticalLayoutGroup verticalLayout = columnObject.AddComponent<VerticalLayoutGroup>();
            verticalLayout.spacing = 6f;
            verticalLayout.childAlignment = TextAnchor.UpperLeft;
            // Labels fill the column's width, so text alignment inside each label decides where
            // the text sits: right for labels, left for values.
            verticalLayout.childForceExpandWidth = true;
            verticalLayout.childForceExpandHeight = false;
            verticalLayout.childControlWidth = true;
            verticalLayout.childControlHeight = true;

            LayoutElement layoutElement = columnObject.AddComponent<LayoutElement>();
            return (columnRect, verticalLayout, layoutElement);
        }

        /// <summary>
        /// The object stays inactive while its text component is added and configured, and is
        /// activated only at the end.
        /// </summary>
        private TextMeshProUGUI CreateLabel(Transform parentTransform, string objectName)
        {
            GameObject labelObject = new GameObject(objectName, typeof(RectTransform));
            labelObject.SetActive(false);
            labelObject.transform.SetParent(parentTransform, false);

            TextMeshProUGUI labelComponent = labelObject.AddComponent<TextMeshProUGUI>();
            // Copies the font and material of the popup body text when that object and its text
            // exist. Otherwise it uses the fallback font from the GUI manager.
            if (UnifiedPopup.instance && UnifiedPopup.instance.bodyText)
            {
                labelComponent.font = UnifiedPopup.instance.bodyText.font;
                labelComponent.fontSharedMaterial = UnifiedPopup.instance.bodyText.fontSharedMaterial;
            }
            else
            {
                labelComponent.font = Jotunn.Managers.GUIManager.Instance.TMP_AveriaSansLibre;
            }

            labelComponent.rectTransform.sizeDelta = Vector2.zero;
            labelComponent.margin = Vector4.zero;
            labelComponent.fontSize = _currentFontSize;
            labelComponent.richText = true;
            labelComponent.raycastTarget = false;
            labelComponent.enableAutoSizing = false;
            // No wrapping and overflow mode mean a label's preferred width is its full single-line
            // width. UpdateClampedWidth and ObserveSampleWidths measure that width.
            labelComponent.textWrappingMode = TextWrappingModes.NoWrap;
            labelComponent.overflowMode = TextOverflowModes.Overflow;

            labelObject.SetActive(true);
            return labelComponent;
        }

        /// <summary>
        /// Each column's minimum only ratchets upward. For example, a label width of 120 sets the
        /// minimum to 120, and a later 90 leaves it at 120 until ResetClampedWidth.
        /// </summary>
        private void ApplyObservedWidths(float leftWidth, float rightWidth)
        {
            if (leftWidth > _maxObservedLeftWidth)
            {
                _maxObservedLeftWidth = leftWidth;
                _leftLayoutElement.minWidth = _maxObservedLeftWidth;
            }

            if (rightWidth > _maxObservedRightWidth)
            {
                _maxObservedRightWidth = rightWidth;
                _rightLayoutElement.minWidth = _maxObservedRightWidth;
            }
        }

        /// <summary>
        /// Position, font size, background and visibility follow this panel's own settings. Two
        /// shared config entries and theme changes are also watched. UnsubscribeLayoutEvents must
        /// stay an exact mirror of this list.
        /// </summary>
        private void SubscribeLayoutEvents()
        {
            _layoutSettings.OffsetX.SettingChanged += OnOffsetSettingChanged;
            _layoutSettings.OffsetY.SettingChanged += OnOffsetSettingChanged;
            _layoutSettings.FontSize.SettingChanged += OnFontSizeSettingChanged;
            _layoutSettings.BackgroundColor.SettingChanged += OnBackgroundSettingChanged;
            _layoutSettings.Show.SettingChanged += OnVisibilitySettingChanged;
            ModConfig.Hud.ShowInfoPanelBackground.SettingChanged += OnBackgroundSettingChanged;
            ModConfig.General.EnableMod.SettingChanged += OnVisibilitySettingChanged;
            HudTheme.ThemeChanged += ApplyThemeColors;
        }

        private void UnsubscribeLayoutEvents()
        {
            _layoutSettings.OffsetX.SettingChanged -= OnOffsetSettingChanged;
            _layoutSettings.OffsetY.SettingChanged -= OnOffsetSettingChanged;
            _layoutSettings.FontSize.SettingChanged -= OnFontSizeSettingChanged;
            _layoutSettings.BackgroundColor.SettingChanged -= OnBackgroundSettingChanged;
            _layoutSettings.Show.SettingChanged -= OnVisibilitySettingChanged;
            ModConfig.Hud.ShowInfoPanelBackground.SettingChanged -= OnBackgroundSettingChanged;
            ModConfig.General.EnableMod.SettingChanged -= OnVisibilitySettingChanged;
            HudTheme.ThemeChanged -= ApplyThemeColors;
        }

        /// <summary>
        /// Re-reads the theme colours and repaints the header and every row. Each value keeps the
        /// primary or secondary colour chosen when its row was added.
        /// </summary>
        private void ApplyThemeColors()
        {
            if (!_panelRoot)
            {
                return;
            }

            if (_floatingHeader)
            {
                _floatingHeader.color = HudTheme.HeaderColor;
            }

            Color labelColor = HudTheme.LabelColor;
            Color primaryValueColor = HudTheme.PrimaryValueColor;
            Color secondaryValueColor = HudTheme.SecondaryValueColor;
            for (int i = 0; i < _rows.Count; i++)
            {
                HudLabelRow row = _rows[i];
                row.Label.color = labelColor;
                row.Value.color = row.IsSecondaryValue ? secondaryValueColor : primaryValueColor;
            }
        }

        /// <summary>
        /// Widths measured at the old size are discarded first, because text at the new size
        /// measures differently. Then every row's font and height change together so labels stay
        /// level with their values.
        /// </summary>
        private void SetFontSize(int fontSize)
        {
            _currentFontSize = fontSize;
            ResetClampedWidth();

            float rowHeight = fontSize * 1.35f;
            for (int rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
            {
                HudLabelRow row = _rows[rowIndex];
                row.Label.fontSize = fontSize;
                row.Value.fontSize = fontSize;
                ApplyRowHeight(row.LeftLayoutElement, rowHeight);
                ApplyRowHeight(row.RightLayoutElement, rowHeight);
            }

            if (_floatingHeader)
            {
                // The header stays 2 points larger than the rows, as in SetFloatingHeader.
                _floatingHeader.fontSize = fontSize + 2f;
            }
        }

        private void SetPosition(Vector2 position)
        {
            if (!_panelRoot)
            {
                return;
            }

            _rootRect.anchoredPosition = position;
        }

        /// <summary>
        /// Re-reads the combined Offset from the settings whenever either the X or the Y entry
        /// changes.
        /// </summary>
        private void OnOffsetSettingChanged(object sender, EventArgs eventArgs)
        {
            SetPosition(_layoutSettings.Offset);
        }

        private void OnFontSizeSettingChanged(object sender, EventArgs eventArgs)
        {
            if (!_panelRoot)
            {
                return;
            }

            SetFontSize(_layoutSettings.FontSize.Value);
            // Runs only after the panel has been resized, so the owner sees the new font size and
            // the cleared widths.
            _onFontSizeChanged?.Invoke();
        }

        /// <summary>
        /// The same handler serves both the shared show-background switch and this panel's colour.
        /// It always re-reads both values instead of using the event sender.
        /// </summary>
        private void OnBackgroundSettingChanged(object sender, EventArgs eventArgs)
        {
            SetBackground(ModConfig.Hud.ShowInfoPanelBackground.Value, _layoutSettings.BackgroundColor.Value);
        }

        private void OnVisibilitySettingChanged(object sender, EventArgs eventArgs)
        {
            if (!_panelRoot)
            {
                return;
            }

            // Only the turning-off case is handled here. Re-enabling the mod or the panel does not
            // reactivate it in this method.
            if (!ModConfig.General.EnableMod.Value || !_layoutSettings.Show.Value)
            {
                // When the owner supplied a deactivation callback, it is called instead of hiding
                // the root directly.
                if (_onDeactivated != null)
                {
                    _onDeactivated();
                }
                else
                {
                    SetActive(false);
                }
            }
        }
    }
}
