/*
 * Form field on an integer slider between the value's limits; it is always valid and answers with
 * the rounded slider value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Slider : UIFormValuePlayer
    {
        [SerializeField] private UISlider _slider = null;
        [SerializeField] private TMP_Text _minLabel = null;
        [SerializeField] private TMP_Text _maxLabel = null;

        public override Selectable Selectable => _slider;

        public override void OnInit(object defaultValue)
        {
            int min = Model.SliderMin.Value;
            // Keeps the range at least one wide, e.g. min 5 and max 3 give max 6.
            int max = Mathf.Max(Model.SliderMax.Value, min + 1);
            _minLabel.text = min.ToString();
            _maxLabel.text = max.ToString();
            _slider.minValue = min;
            _slider.maxValue = max;

            if (defaultValue != null && defaultValue is int)
            {
                int value = (int)defaultValue;
                if (Utils.IsBetween(value, min, max))
                {
                    _slider.value = value;
                    return;
                }
            }

            // Without a usable default the slider starts at 0 pulled into range, e.g. 1 for a 1 to
            // 10 range, or 0 for -5 to 5.
            _slider.value = Mathf.Clamp(0, min, max);
        }

        public override bool IsValid()
        {
            return true;
        }

        public override object GetSingleValue()
        {
            // Rounds the float slider value, e.g. 3.6 gives 4.
            return Mathf.RoundToInt(_slider.value);
        }
    }
}
