/*
 * Shared registry of named colors and named Style objects, plus helpers that push styles onto
 * UIGraphicStyle components. Registering an existing key replaces its entry. Changing a color does
 * not update any style on its own: UpdateAllStyles recomputes each Style's colors, and
 * UpdateAllStylesUI then reapplies styles to the components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.UIStyle
{
    public class StyleManager : PersistentSingleton<StyleManager>
    {
        public Dictionary<string, Style> Styles { get; } = new Dictionary<string, Style>();
        
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public void Clear()
        {
            _colors.Clear();
            Styles.Clear();
        }
        
        #region Colors
        
        public void RegisterColor(string key, Color color)
        {
            _colors[key] = color;
        }

        public Color GetColor(string key)
        {
            // An unknown key yields white instead of throwing. A Style built before its colors are
            // registered therefore stays white until its UpdateColors runs again.
            return !_colors.TryGetValue(key, out var color) ? Color.white : color;
        }

        #endregion

        #region Styles
        
        public void RegisterStyle(string key, Style style)
        {
            Styles[key] = style;
        }
        
        public Style GetStyle(string key)
        {
            // Returns null for an unknown key; UIGraphicStyle.ApplyStyle treats null as "leave the
            // colors unchanged".
            return !Styles.TryGetValue(key, out var style) ? null : style;
        }

        public void UpdateAllStyles()
        {
            foreach (var style in Styles.Values)
            {
                style.UpdateColors();
            }
        }
        
        public IEnumerable<Style> GetAllStyles()
        {
            return Styles.Values;
        }

        #endregion
        
        #region UI Styles

        public static void UpdateAllStylesUI()
        {
            // The true argument makes the search include inactive objects.
            UpdateAllStylesUI(FindObjectsOfType<UIGraphicStyle>(true));
        }
        
        public static void UpdateAllStylesUI(Component component)
        {
            UpdateAllStylesUI(component.gameObject);
        }
        
        public static void UpdateAllStylesUI(GameObject gameObject)
        {
            UpdateAllStylesUI(gameObject.GetComponentsInChildren<UIGraphicStyle>(true));
        }
        
        public static void UpdateAllStylesUI(IEnumerable<UIGraphicStyle> graphicStyles)
        {
            foreach (var graphicStyle in graphicStyles)
            {
                graphicStyle.UpdateStyle();
            }
        }
        
        #endregion

    }
}
