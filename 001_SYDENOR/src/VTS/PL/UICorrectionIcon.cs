/*
 * Shows a pass or fail mark. SetState swaps the image's sprite and tints it with the shared
 * correct or wrong color, so one call keeps both in step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL {
    public class UICorrectionIcon : MonoBehaviour {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Sprite _successIcon;
        [SerializeField]
        private Sprite _wrongIcon;

        public void SetState(bool success) {
            _icon.sprite = success ? _successIcon : _wrongIcon;
            _icon.color = success ? VTSStyles.CorrectColor : VTSStyles.WrongColor;
        }
    }
}
