using System;
using UnityEngine;

namespace QuaraVel.Core.UI
{
    /// <summary>
    /// The state of one HUD status row, read through a function each time so the row shows the current value and
    /// language.
    /// <br/>
    /// WidthSamples holds every string the row can show, so its width can be measured independently of the value
    /// currently shown.
    /// </summary>
    public sealed class HudIndicator
    {
        private readonly Func<string> _getText;

        public HudIndicator(Func<string> getText, params Func<string>[] widthSamples)
        {
            _getText = getText;
            // The samples are functions, called when measuring, so a language change is picked up.
            WidthSamples = widthSamples;
        }

        public string Text => _getText();

        /// <summary>
        /// Every string this indicator can display, so its width can be measured without reading the current value.
        /// </summary>
        public Func<string>[] WidthSamples { get; }

        /// <summary>A two state indicator, measured over both of its texts.</summary>
        public static HudIndicator Choice(Func<bool> isFirst, Func<string> first, Func<string> second)
        {
            // For example, OnOff measures both StatusOn and StatusOff, so the row keeps one width
            // when the value toggles.
            return new HudIndicator(() => isFirst() ? first() : second(), first, second);
        }

        public static HudIndicator OnOff(Func<bool> isOn)
        {
            return Choice(isOn, () => HudTheme.StatusOn, () => HudTheme.StatusOff);
        }
    }
}
