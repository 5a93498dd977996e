/*
 * Form field with a row of star buttons taken from the container, so the number of stars comes
 * from the prefab. Clicking a star selects a rating, hovering previews one, and the answer is the
 * 1-based star number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Stars : UIFormValuePlayer
    {
        [SerializeField] private Transform _buttonsContainer = null;
        [SerializeField] private Sprite _starEmpty = null;
        [SerializeField] private Sprite _starFull = null;

        private Button[] _buttons;
        private List<Image> _icons = new List<Image>();

        /// <summary>
        /// Zero-based index of the chosen star, -1 while nothing is chosen, which IsValid treats as
        /// invalid.
        /// </summary>
        private int _selectedValue = -1;

        private Color _colorEmpty;
        private Color _colorFull;

        public override Selectable Selectable => _buttons.First();

        public override void OnInit(object defaultValue)
        {
            _buttons = _buttonsContainer.GetComponentsInChildren<Button>();
            _colorEmpty = VTSStyles.GetPlayerColor("content");
            _colorFull = VTSStyles.GetPlayerColor("main");

            for (int i = 0; i < _buttons.Length; i++)
            {
                Button button = _buttons[i];
                // Copies the loop index so each lambda captures its own star.
                int tmpIndex = i;
                button.AddListener(() => SetSelectedValue(tmpIndex));

                button.gameObject.AddComponent<UIOnHover>().OnStateChanged = hovered =>
                    ShowValue(hovered ? tmpIndex : _selectedValue);

                // Each star's image is the first Image under the button's first child, so icon i
                // matches button i.
                _icons.Add(button.transform.GetChild(0).GetComponentInChildren<Image>());
            }

            if (defaultValue != null && defaultValue is int)
            {
                int value = (int)defaultValue;
                // A default n is checked with Utils.IsBetween against 1 and the star count and
                // selects star n-1, which also refreshes the Next button.
                if (Utils.IsBetween(value, 1, _buttons.Length))
                {
                    SetSelectedValue(value - 1);
                    return;
                }
            }

            ShowValue(-1);
        }

        public void SetSelectedValue(int value)
        {
            _selectedValue = value;
            ShowValue(value);
            UpdateValidateButton();
        }

        private void ShowValue(int value)
        {
            for (int i = 0; i < _icons.Count; i++)
            {
                Image icon = _icons[i];
                // Fills every star up to and including value, e.g. 2 fills the first three and -1
                // fills none.
                if (value >= i)
                {
                    icon.sprite = _starFull;
                    icon.color = _colorFull;
                }
                else
                {
                    icon.sprite = _starEmpty;
                    icon.color = _colorEmpty;
                }
            }
        }

        public override bool IsValid()
        {
            return _selectedValue >= 0;
        }

        public override object GetSingleValue()
        {
            return _selectedValue + 1;
        }
    }
}
