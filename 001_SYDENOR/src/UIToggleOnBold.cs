/*
 * Makes every child TMP text bold while the toggle is on and normal while it is off.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace SYDENOR {

    [RequireComponent(typeof(Toggle))]
    public class UIToggleOnBold : UnityEngine.MonoBehaviour {

        public void Start() {
            var toggle = GetComponent<Toggle>();
            toggle.AddListener(Apply);
            Apply(toggle.isOn);
        }

        private void Apply(bool on) {
            // Texts are looked up on each change, so texts added later are included; inactive ones
            // are not found.
            TMP_Text[] texts = GetComponentsInChildren<TMP_Text>();
            foreach (var t in texts) {
                t.fontStyle = on ? FontStyles.Bold : FontStyles.Normal;
            }
        }
    }
}
