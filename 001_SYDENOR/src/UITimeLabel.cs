/*
 * Formats a count of seconds as "h m s" text and binds it to a TMP label through a one-way
 * converter. Hours appear only when nonzero, minutes appear when minutes or hours are nonzero, and
 * seconds always appear.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR {

    public class UITimeLabel : UnityEngine.MonoBehaviour {

        [SerializeField]
        private TMP_Text _field;

        /// <summary>
        /// Example: 3725 gives hours 1, remaining 125, minutes 2, seconds 5, so "1h 2m 5s". 125
        /// gives "2m 5s".
        /// </summary>
        private string ToTimeString(float value) {
            string displayString = "";

            float remaining = value % 3600;
            int hours = Mathf.FloorToInt(value / 3600);
            if(hours != 0) {
                displayString += hours.ToString() + "h";
            }
            int minutes = Mathf.FloorToInt(remaining / 60);
            if (minutes != 0 || hours != 0) {
                if (!string.IsNullOrEmpty(displayString)) {
                    displayString += " ";
                }
                // The "##" custom format prints no leading zeros.
                displayString += minutes.ToString("##") + "m";
            }
            float seconds = remaining % 60;
            if (!string.IsNullOrEmpty(displayString)) {
                displayString += " ";
            }
            displayString += seconds.ToString("##") + "s";

            return displayString;
        }

        /// <summary>
        /// The int source is cast to float for ToTimeString. Only a source-to-text converter is
        /// set.
        /// </summary>
        public ValueDataConverterBind<int, string> ValueDataBind(IntData source, EBindType type = EBindType.TwoWay) {
            var binder = _field.ValueDataConverterBind(source);
            binder.SetConverters((int v) => {
                return ToTimeString(v);
            });
            return binder;
        }

        public ValueDataConverterBind<float, string> ValueDataBind(FloatData source, EBindType type = EBindType.TwoWay) {
            var binder = _field.ValueDataConverterBind(source);
            binder.SetConverters((float v) => {
                return ToTimeString(v);
            });
            return binder;
        }
    }
}
