/*
 * Resolves four button state colors (normal, highlighted, pressed, disabled) from color keys
 * registered in StyleManager. A state with its own key uses that color. Otherwise highlighted and
 * pressed are derived from the interaction color when it differs from the normal key, or else from
 * the normal color, and disabled is derived from the normal color. The colors are computed only in
 * UpdateColors, so it must run again after the manager's colors change; the constructors and
 * SetDarkerHighlight call it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.UIStyle
{
    public class Style
    {
        public Color NormalColor { get; private set; }
        public Color HighlightedColor { get; private set; }
        public Color PressedColor { get; private set; }
        public Color DisabledColor { get; private set; }
        public bool DarkerHighlight { get; private set; }

        /// <summary>
        /// A null state key means that state is derived from another color. The one-key and two-key
        /// constructors leave the three state keys null, and the four-key constructor leaves the
        /// interaction key null.
        /// </summary>
        public string normalColorKey;
        public string highlightedColorKey;
        public string pressedColorKey;
        public string disabledColorKey;
        public string interactionColorKey;

        /// <summary>
        /// The single key serves as both normal and interaction color. Since the two are equal,
        /// highlighted and pressed are derived from the normal color.
        /// </summary>
        public Style(string colorKey): this(colorKey, colorKey)
        {
        }

        public Style(string normalColorKey, string interactionColorKey)
        {
            this.normalColorKey = normalColorKey;
            this.interactionColorKey = interactionColorKey;
            UpdateColors();
        }
        
        public Style(string normalColorKey, string highlightedColorKey, string pressedColorKey, string disabledColorKey)
        {
            this.normalColorKey = normalColorKey;
            this.highlightedColorKey = highlightedColorKey;
            this.pressedColorKey = pressedColorKey;
            this.disabledColorKey = disabledColorKey;

            UpdateColors();
        }

        public Style(Style style)
        {
            normalColorKey = style.normalColorKey;
            highlightedColorKey = style.highlightedColorKey;
            pressedColorKey = style.pressedColorKey;
            disabledColorKey = style.disabledColorKey;
            interactionColorKey = style.interactionColorKey;

            UpdateColors();
        }

        public void SetDarkerHighlight()
        {
            DarkerHighlight = true;
            
            UpdateColors();
        }
        
        public void UpdateColors()
        {
            var manager = StyleManager.Instance;
            
            NormalColor = manager.GetColor(normalColorKey);

            // A bright normal color (luminance above 0.8) or a call to SetDarkerHighlight switches
            // the factors passed to Derive below 1: highlight 0.8 and pressed 0.6, instead of 1.2
            // and 0.85.
            var isDarker = DarkerHighlight || NormalColor.GetLuminance() > 0.8f;
            var highlightFactor = isDarker ? 0.8f : 1.2f;
            var pressedFactor = isDarker ? 0.6f : 0.85f;
            
            if (highlightedColorKey != null)
            {
                HighlightedColor = manager.GetColor(highlightedColorKey);
            }
            else if (interactionColorKey != null && interactionColorKey != normalColorKey)
            {
                HighlightedColor = manager.GetColor(interactionColorKey).Derive(highlightFactor);
            }
            else
            {
                HighlightedColor = NormalColor.Derive(highlightFactor);
            }

            if (pressedColorKey != null)
            {
                PressedColor = manager.GetColor(pressedColorKey);
            }
            else if (interactionColorKey != null && interactionColorKey != normalColorKey)
            {
                PressedColor = manager.GetColor(interactionColorKey).Derive(pressedFactor);
            }
            else
            {
                PressedColor = NormalColor.Derive(pressedFactor);
            }

            // The disabled color never uses the interaction key. Without its own key it is derived
            // from the normal color with factor 0.6.
            if (disabledColorKey != null)
            {
                DisabledColor = manager.GetColor(disabledColorKey);
            }
            else
            {
                DisabledColor = NormalColor.Derive(0.6f);
            }
        }
    }
}
