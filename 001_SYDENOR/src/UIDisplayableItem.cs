/*
 * Shows and hides an item by animating its scale and CanvasGroup through Tweener, and can hide it
 * on its own after a delay or on a button press. Init lazily sets the starting look once, so any
 * public method can be called first. _state tracks whether the item counts as shown and gates the
 * checks in Update.
 */
using UnityEngine;

namespace SYDENOR
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIDisplayableItem : MonoBehaviour
    {
        [SerializeField] private bool _startState = true;
        [SerializeField] private bool _hideOnMouseClick;
        [SerializeField] private float _hideAfterDelay;

        private CanvasGroup _canvasGroup;
        private bool _state;
        private float _showTime;

        private void Init()
        {
            // A cached CanvasGroup means setup already ran, so later calls keep the current look.
            if (_canvasGroup != null)
                return;

            _canvasGroup = transform.GetComponent<CanvasGroup>();

            // Initialize the display item state.
            if (_startState)
            {
                _canvasGroup.alpha = 0;
                transform.SetLocalScale(0.1f);
            }
            else
            {
                _canvasGroup.alpha = 1;
                transform.SetLocalScale(1f);
            }

            _state = _startState;
        }

        void Update()
        {
            if (_state)
            {
                // Time is measured from the last Display call; a delay of zero or less turns
                // auto-hide off.
                if (_hideAfterDelay > 0 && Time.time - _showTime > _hideAfterDelay)
                {
                    SlowHide();
                }

                if (_hideOnMouseClick && PersistentSingleton<InputManager>.Instance.ButtonPressed())
                {
                    Hide();
                }
            }
        }

        public void Display()
        {
            Init();

            _canvasGroup.blocksRaycasts = true;
            transform.SetLocalScale(0.1f);

            Tweener.Begin(gameObject, 0.25f)
                .Scale(1.0f)
                .Visible();

            _state = true;
            _showTime = Time.time;
        }

        public void Hide()
        {
            Init();

            _canvasGroup.blocksRaycasts = false;
            transform.SetLocalScale(1f);

            Tweener.Begin(gameObject, 0.25f)
                .Scale(0.1f)
                .Hidden();

            _state = false;
        }

        public void SlowHide()
        {
            Init();

            _canvasGroup.blocksRaycasts = false;

            // Unlike Hide, this only fades over 2 seconds and leaves the scale as it is.
            Tweener.Begin(gameObject, 2)
                .Hidden();

            _state = false;
        }
    }
}
