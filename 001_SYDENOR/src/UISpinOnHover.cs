/*
 * Rotates the object around Z to angle on pointer enter and back to 0 on exit, smoothly over
 * duration seconds. Any running tween is stopped first so two rotations never fight over the
 * transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR {
    public class UISpinOnHover : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

#pragma warning disable 0649
        [SerializeField]
        private float duration = 0.3f;
        [SerializeField]
        private float angle = 180;
#pragma warning restore 0649

        private Tweener _animation;

        public void OnPointerEnter(PointerEventData eventData) {
            if ((bool)_animation) {
                _animation.Stop(true);
            }
            _animation = Tweener.Begin(gameObject, duration).RotationZ(angle, true).Smooth();
        }

        public void OnPointerExit(PointerEventData eventData) {
            if ((bool)_animation) {
                _animation.Stop(true);
            }
            _animation = Tweener.Begin(gameObject, duration).RotationZ(0, true).Smooth();
        }
    }
}
