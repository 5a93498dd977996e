/*
 * Fills one accessibility theme entry: its name is localized with the key AccessibilityTheme_
 * followed by the theme's key. The default theme hides the color sample and stops there. Any other
 * theme paints the four sample graphics with its template's main, main content, background and
 * background content colors.
 */
using SYDENOR.Localization;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS.PL.Menu
{
    public class UIAccessibilityThemeToggle : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _name = null;

        [SerializeField]
        private GameObject _colorsContainer = null;
        [SerializeField]
        private Graphic _mainGraphic = null;
        [SerializeField]
        private Graphic _mainContentGraphic = null;
        [SerializeField]
        private Graphic _backgroundGraphic = null;
        [SerializeField]
        private Graphic _backgroundContentGraphic = null;

        public void Init(AccessibilityTheme theme)
        {
            _name.GetOrAddComponent<UILocalizer>().Key = "AccessibilityTheme_" + theme.Key;

            if (theme.IsDefault)
            {
                _colorsContainer.SetActive(false);
                return;
            }

            var ColorTemplate = theme.Template;
            _mainGraphic.color = ColorTemplate.main;
            _mainContentGraphic.color = ColorTemplate.mainContent;
            _backgroundGraphic.color = ColorTemplate.background;
            _backgroundContentGraphic.color = ColorTemplate.backgroundContent;
        }
    }
}
