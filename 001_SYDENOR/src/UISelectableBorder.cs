/*
 * Fades a target CanvasGroup to show the state of the Selectable on the same object: alpha 0.5
 * when not interactable, 0 while hovered and 1 otherwise, each change tweened over 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR
{
    [RequireComponent(typeof(Selectable))]
    public class UISelectableBorder : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private CanvasGroup _target;

        private Selectable _selectable;
        private bool _interactable = true;
        private bool _hovered;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();

            _interactable = _selectable.IsInteractable();
            UpdateBorderState();
        }

        private void Update()
        {
            // Interactability is polled each frame and the tween restarts only when it changes.
            if (_interactable != _selectable.IsInteractable())
            {
                _interactable = _selectable.IsInteractable();

                UpdateBorderState();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            UpdateBorderState();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            UpdateBorderState();
        }

        public void OnDisable()
        {
            // Clearing hover on disable keeps the border from staying faded when the object is
            // shown again, since no exit event arrives.
            _hovered = false;
            UpdateBorderState();
        }

        private void UpdateBorderState()
        {
            Tweener.Begin(_target.gameObject, 0.1f, true)
                .Opacity(GetTargetAlpha());
        }

        private float GetTargetAlpha()
        {
            if (!_interactable)
            {
                return 0.5f;
            }

            return (_hovered) ? 0 : 1f;
        }
    }
}
