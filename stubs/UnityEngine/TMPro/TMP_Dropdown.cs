// Stand-in for TextMeshPro (Unity package): TMP_Dropdown, a choice among options.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The index of the chosen option. A change raises onValueChanged and shows the option in
    /// the caption.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// Text and image of one option.
        /// </summary>
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;

        public TMP_Text captionText { get; set; }

        public Image captionImage { get; set; }

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>
        /// Kept within the options; unchanged while there are none.
        /// </summary>
        public int value
        {
            get => _value;
            set => SetValue(value, true);
        }

        /// <summary>
        /// Shows the chosen option in the caption text and image.
        /// </summary>
        public void RefreshShownValue()
        {
            OptionData data = _value >= 0 && _value < options.Count ? options[_value] : null;
            if (captionText != null)
            {
                captionText.text = data != null && data.text != null ? data.text : string.Empty;
            }
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (options.Count == 0)
            {
                return;
            }
            int newValue = Mathf.Clamp(input, 0, options.Count - 1);
            if (newValue == _value)
            {
                return;
            }
            _value = newValue;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(_value);
            }
        }
    }
}
