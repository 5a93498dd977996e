/*
 * Title bar for popups. Init fills in an optional icon, a localized title and a close button that
 * runs the given action, and UpdateStyle pushes one style key to every listed graphic style.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using SYDENOR.UIStyle;

namespace SYDENOR
{
    public class UIPopupBar : MonoBehaviour
    {
        public const int HEIGHT = 32;
        public const int HEIGHT_CUSTOMBAR = 70;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private TMP_Text _title;

        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private Image _closeButtonIcon;
        [SerializeField]
        private GameObject _space;

        [SerializeField]
        private List<UIGraphicStyle> _uiGraphicStylesList;

        [SerializeField]
        public GameObject _separatorBar;

        public GameObject SeparatorBar {
            get
            {
                return _separatorBar;
            }
        }

        public void Init(Sprite icon, string titleKey, bool showCloseButton, System.Action closeAction, bool animate = false) {
            _icon.sprite = icon;
            // A null icon hides the image and shows the _space filler instead, if a filler is
            // assigned.
            _icon.gameObject.SetActive(icon != null);  
            if (animate)
            {
                // With animate, the icon starts transparent and, over one second, tweens its Y
                // rotation to 900 while fading in.
                _icon.gameObject.SetTransparent();
                Tweener.Begin(_icon.gameObject, 1f)
                  .RotationY(900, false)
                  .Visible()
                  .Smooth(false);
               
            }
            
            if (_space != null)
            {
                _space.SetActive(icon == null);
            }

            // An empty or null key leaves the prefab's title text as it is; otherwise the key is
            // passed to the title's UILocalizer together with "APP".
            if (string.IsNullOrEmpty(titleKey) == false) {
                _title.GetComponent<SYDENOR.Localization.UILocalizer>().Set(titleKey, "APP");
            }

            if (showCloseButton) {
                // The close action is called from a lambda when the button is clicked; without a
                // close button the button object is hidden.
                _closeButton.AddListener(() => { closeAction(); });
            }
            else {
                _closeButton.gameObject.SetActive(false);
            }
        }

        public void UpdateStyle(string styleKey = null)
        {
            // A null or empty key changes nothing; otherwise each style gets the key and is
            // refreshed immediately.
            if (!string.IsNullOrEmpty(styleKey))
            {
                foreach (UIGraphicStyle _uiGraphicStyle in _uiGraphicStylesList)
                {
                    _uiGraphicStyle.StyleKey = styleKey;
                    _uiGraphicStyle.UpdateStyle();
                }
            }
        }

        public TMP_Text Title {
            get {
                return _title;
            }
        }

        public Image CloseButtonIcon {
            get {
                return _closeButtonIcon;
            }
        }
    }
}
