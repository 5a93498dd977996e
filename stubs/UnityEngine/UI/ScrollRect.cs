// Stand-in for the Unity engine: ScrollRect, a scrolled view over a content rect.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps the scroll position of its content as a normalized position (0 = left or bottom,
    /// 1 = right or top), starting at the top left. Setting it, dragging or scrolling moves the
    /// content and the scrollbars and raises onValueChanged.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 _normalizedPosition = new Vector2(0f, 1f);
        private Scrollbar _horizontalScrollbar;
        private Scrollbar _verticalScrollbar;
        private bool _dragging;

        public RectTransform content { get; set; }

        /// <summary>
        /// The visible area; this object's rect when not set.
        /// </summary>
        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float scrollSensitivity { get; set; } = 1f;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar horizontalScrollbar
        {
            get => _horizontalScrollbar;
            set => _horizontalScrollbar = SetScrollbar(_horizontalScrollbar, value, SetHorizontalNormalizedPosition);
        }

        public Scrollbar verticalScrollbar
        {
            get => _verticalScrollbar;
            set => _verticalScrollbar = SetScrollbar(_verticalScrollbar, value, SetVerticalNormalizedPosition);
        }

        public Vector2 normalizedPosition
        {
            get => _normalizedPosition;
            set => SetNormalizedPosition(value);
        }

        public float horizontalNormalizedPosition
        {
            get => _normalizedPosition.x;
            set => SetHorizontalNormalizedPosition(value);
        }

        public float verticalNormalizedPosition
        {
            get => _normalizedPosition.y;
            set => SetVerticalNormalizedPosition(value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            // Dragging the content right or up shows what is left of it or below it.
            MoveBy(-eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            _dragging = false;
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive())
            {
                return;
            }
            // Scrolling up shows what is above, scrolling right what is on the right.
            MoveBy(eventData.scrollDelta * scrollSensitivity);
        }

        /// <summary>
        /// Moves the view over the content by a distance in pixels (right and up are positive),
        /// converted to the normalized position with the part of the content that does not fit
        /// in the view.
        /// </summary>
        private void MoveBy(Vector2 distance)
        {
            var position = _normalizedPosition;
            var hiddenSize = GetHiddenSize();
            if (horizontal && hiddenSize.x > 0f)
            {
                position.x += distance.x / hiddenSize.x;
            }
            if (vertical && hiddenSize.y > 0f)
            {
                position.y += distance.y / hiddenSize.y;
            }
            SetNormalizedPosition(position);
        }

        private Vector2 GetHiddenSize()
        {
            if (content == null)
            {
                return Vector2.zero;
            }
            var view = viewport != null ? viewport : transform as RectTransform;
            var viewSize = view != null ? view.rect.size : Vector2.zero;
            return content.rect.size - viewSize;
        }

        private void SetHorizontalNormalizedPosition(float value)
        {
            SetNormalizedPosition(new Vector2(value, _normalizedPosition.y));
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            SetNormalizedPosition(new Vector2(_normalizedPosition.x, value));
        }

        private void SetNormalizedPosition(Vector2 value)
        {
            if (movementType != MovementType.Unrestricted)
            {
                value = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
            }
            if (value == _normalizedPosition)
            {
                return;
            }
            MoveContent(value - _normalizedPosition);
            _normalizedPosition = value;
            if (_horizontalScrollbar != null)
            {
                _horizontalScrollbar.SetValueWithoutNotify(value.x);
            }
            if (_verticalScrollbar != null)
            {
                _verticalScrollbar.SetValueWithoutNotify(value.y);
            }
            onValueChanged.Invoke(value);
        }

        /// <summary>
        /// Moves the content the opposite way to the view: by the change of normalized position
        /// times the part of the content that does not fit in the view.
        /// </summary>
        private void MoveContent(Vector2 normalizedChange)
        {
            var hiddenSize = GetHiddenSize();
            if (content == null || (hiddenSize.x <= 0f && hiddenSize.y <= 0f))
            {
                return;
            }
            var position = content.anchoredPosition;
            if (hiddenSize.x > 0f)
            {
                position.x -= normalizedChange.x * hiddenSize.x;
            }
            if (hiddenSize.y > 0f)
            {
                position.y -= normalizedChange.y * hiddenSize.y;
            }
            content.anchoredPosition = position;
        }

        /// <summary>
        /// Moving a scrollbar scrolls the view.
        /// </summary>
        private static Scrollbar SetScrollbar(Scrollbar oldScrollbar, Scrollbar newScrollbar, UnityAction<float> listener)
        {
            if (oldScrollbar != null)
            {
                oldScrollbar.onValueChanged.RemoveListener(listener);
            }
            if (newScrollbar != null)
            {
                newScrollbar.onValueChanged.AddListener(listener);
            }
            return newScrollbar;
        }
    }
}
