// Stand-in for the Unity engine: ScrollRect, a scrolled view over a content rect.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps the scroll position of its content as a normalized position (0 = left or bottom,
    /// 1 = right or top), starting at the top left. Setting it moves the scrollbars and raises
    /// onValueChanged; moving a scrollbar sets it. No pointer drags or scrolls here.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler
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

        /// <summary>
        /// This stub keeps the position as a plain value. Unity's ScrollRect works it out from
        /// where the content sits, and moves the content when it is set.
        /// </summary>
        private Vector2 _normalizedPosition = new Vector2(0f, 1f);
        private Scrollbar _horizontalScrollbar;
        private Scrollbar _verticalScrollbar;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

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

        /// <summary>
        /// Does nothing here. In Unity's ScrollRect this starts dragging the content.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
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
            if (value == _normalizedPosition)
            {
                return;
            }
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
