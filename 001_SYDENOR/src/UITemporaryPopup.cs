/*
 * Show starts the object transparent at quarter scale and tweens it to visible full size over 0.25
 * s. After _displayDuration seconds it then fades it out over 1.5 s.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR {

    public class UITemporaryPopup : UnityEngine.MonoBehaviour {

        [SerializeField]
        private float _displayDuration = 2;

        public void Show() {
            gameObject.SetTransparent();
            transform.SetLocalScale(0.25f);

            Tweener.Begin(gameObject, 0.25f, true).Visible().Scale(1).Smooth().SetCallback(() => {
                Tweener.Begin(gameObject, 1.50f, false).Hidden().Smooth().SetDelay(_displayDuration);
            });
        }
    }
}
