/*
 * Base class for panels opened from the corner menu. Init stores the owner's close callback, wires
 * an optional close button, starts a fade-in and then runs the subclass OnInit. Close runs only
 * once: it notifies the owner and then the subclass, blocks input and fades out before destroying
 * the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    public abstract class UICornerMenuPanel : MonoBehaviour
    {
        public const float ANIM_DURATION = 0.25f;

        [SerializeField] private Button _closeButton;

        private Action _onClose;
        private bool _closed;

        protected abstract void OnInit();

        public void Init(Action onClose)
        {
            _onClose = onClose;
            if (_closeButton != null)
                _closeButton.AddListener(Close);

            this.GetOrAddComponent<CanvasGroup>();
            Tweener.Begin(gameObject, ANIM_DURATION)
                .Visible()
                .Smooth()
                .SetCallback(() =>
                {
                    // Raycasts are enabled only after the fade-in finishes.
                    gameObject.ActivateRaycast();
                });

            try
            {
                // Subclass errors are logged rather than thrown, so the panel still appears and
                // keeps its close wiring.
                OnInit();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void Close()
        {
            // This guard makes repeated Close calls, from the button and from the owner alike, do
            // nothing.
            if (_closed)
                return;

            _closed = true;
            _onClose.Invoke();
            OnClose();

            // Input is blocked at once while the fade-out plays.
            gameObject.DeactivateRaycast();
            Tweener.Begin(gameObject, ANIM_DURATION)
                .Hidden()
                .Smooth()
                .SetCallback(() =>
                {
                    Destroy(gameObject);
                });
        }

        protected virtual void OnClose()
        {
        }
    }
}
