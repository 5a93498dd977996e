/*
 * Animates a switch: the dot slides between local x ±9.68 and the on and off graphics cross-fade.
 * The initial state is set in Start, before the listener is added, and later changes run through
 * the same tween.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {

    [RequireComponent(typeof(Toggle))]
    public class UIToggleOnOff : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private Graphic _off;
        [SerializeField]
        private Graphic _on;
        [SerializeField]
        private RectTransform _dot;
#pragma warning restore 0649

        /// <summary>
        /// The dot sits at +9.68 when on and -9.68 when off.
        /// </summary>
        private const float DOT_POS_X_OFFSET = 9.68f;
        private const float ANIM_DURATION = 0.1f;

        private void Start() {
            var toggle = GetComponent<Toggle>();
            Set(toggle.isOn);

            toggle.AddListener(Set);
        }

        private void Set(bool value) {
            var onOpacity = value ? 1 : 0;
            var dotPosX = value ? DOT_POS_X_OFFSET : -DOT_POS_X_OFFSET;
            var distance = Mathf.Abs(dotPosX - _dot.localPosition.x);
            // Duration scales with the distance left, so speed is constant. A full 19.36 trip
            // takes 0.1 s, and going from x = 0 to 9.68 takes 0.05 s.
            var duration = ANIM_DURATION * distance / (DOT_POS_X_OFFSET * 2);

            Tweener.Begin(gameObject, duration, true).Smooth(false)
                .AddInterpolator(new FloatInterpolator(_on.color.a, onOpacity, SetOnOpacity)).
                AddInterpolator(new FloatInterpolator(_dot.localPosition.x, dotPosX, (float v) => { _dot.SetLocalX(v); }));
        }

        private void SetOnOpacity(float opacity) {
            // The two alphas always sum to 1, so exactly one graphic appears fully at each end.
            _off.color = _off.color.SetAlpha(1 - opacity);
            _on.color = _on.color.SetAlpha(opacity);
        }
    }
}
