/*
 * Moves a UI rect with the pointer. It keeps the rect's place, as fractions of the parent, in two
 * FloatData values that ValueDataBind can link to outside sources. Each drag step adds the grab
 * offset and runs SnapPosition, where Shift locks movement to one axis and Alt skips edge
 * snapping. CheckPositionValidity then pulls the rect inside its limits before OnDragEvent fires.
 * At drag end the relative position is written into the FloatData, through the CommandCollector
 * when one is bound, and any change of those values moves the rect back through
 * Source_OnValueChanged.
 */
using SYDENOR.UndoRedo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class UIDraggableItem : UIEditableItem, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void DragEvent(UIDraggableItem source, Vector2 relative);
        public event DragEvent OnBeginDragEvent = delegate { };
        public event DragEvent OnDragEvent = delegate { };
        public event DragEvent OnEndDragEvent = delegate { };

        private const float SNAP_SENSIBILITY = 10;

        [SerializeField] private Vector2 _cursorOffset = Vector2.zero;
        [SerializeField] private bool _snap;
        [SerializeField] protected Texture2D _cursorOnHover;

        private bool _hovered;
        public bool Dragging { get; private set; }

        /// <summary>
        /// Set by ValueDataBind; while null, end-of-drag writes go straight to the FloatData
        /// instead of being recorded.
        /// </summary>
        private CommandCollector _collector;
        private FloatData _xPos;
        private FloatData _yPos;
        private Vector2 _dragOffset;
        private Vector3 _lastMovementPosition;

        /// <summary> World position at drag start </summary>
        public Vector3 PositionAtDragStart { get; private set; }

        protected override void OnAwake()
        {
            _xPos = new FloatData();
            _yPos = new FloatData();
            _xPos.OnValueChanged += Source_OnValueChanged;
            _yPos.OnValueChanged += Source_OnValueChanged;
        }

        private void Update()
        {
            // Re-applying each frame while Shift or Alt is held makes the axis lock or the snap
            // bypass take effect even when the pointer does not move.
            if (Dragging)
            {
                if (ShortcutManager.ShiftPressed || ShortcutManager.AltPressed)
                {
                    ApplyDrag(_lastMovementPosition);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_cursorOnHover != null)
            {
                SetCursor(null);
            }
        }

        public void OnDisable()
        {
            if (_cursorOnHover != null)
            {
                SetCursor(null);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            // Re-read on every enter, so an override of GetCursor can choose a cursor from the
            // current state, such as the item's rotation.
            _cursorOnHover = GetCursor();
            if (_cursorOnHover != null && !Dragging)
            {
                SetCursor(_cursorOnHover);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            if (_cursorOnHover != null && !Dragging)
            {
                SetCursor(null);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            Dragging = true;
            // Example: an item at (100, 100) grabbed at (110, 105) gives offset (-10, -5); when
            // the pointer reaches (200, 200), the item goes to (190, 195).
            _dragOffset = (Vector2)_rectTransform.position - GetCoords(eventData);
            SavePositionAtDragStart();
            _lastMovementPosition = GetCoords(eventData);
            OnBeginDragEvent(this, GetRelativePosition());
        }

        public void SavePositionAtDragStart()
        {
            PositionAtDragStart = _rectTransform.position;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            _lastMovementPosition = GetCoords(eventData);
            ApplyDrag(_lastMovementPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            Dragging = false;
            // Leaving during a drag keeps the cursor, so it is restored here only if the pointer
            // has already left.
            if (_cursorOnHover != null && !_hovered)
            {
                SetCursor(null);
            }

            // Captured once, so the recorded command writes the drop position and not wherever the
            // item is when the command runs.
            var relative = GetRelativePosition();
            if (_collector != null)
            {
                _collector.RecordCommand(() =>
                {
                    _xPos.Value = relative.x;
                    _yPos.Value = relative.y;
                }, false);
            }
            else
            {
                _xPos.Value = relative.x;
                _yPos.Value = relative.y;
            }
            OnEndDragEvent(this, relative);
        }

        public void SetPosWithRelativePosition()
        {
            Vector2 relative = GetRelativePosition();
            _xPos.Value = relative.x;
            _yPos.Value = relative.y;
        }

        private Vector2 GetCoords(PointerEventData eventData)
        {
            return CanvasCoords.ConvertPos(eventData.position);
        }

        private void ApplyDrag(Vector2 position)
        {
            // Snapping works on the raw target first, so the limit check after it can still pull a
            // snapped item back inside.
            _rectTransform.position = SnapPosition(position + _dragOffset);
            CheckPositionValidity();
            OnDragEvent(this, GetRelativePosition());
        }

        public void CheckPositionValidity()
        {
            // CheckPosition also returns false with a zero delta when the limit is smaller than
            // the item, and then the rect stays where it is.
            if (!CheckPosition(out var delta))
            {
                _rectTransform.position += delta;
            }
        }

        protected virtual Texture2D GetCursor()
        {
            return _cursorOnHover;
        }

        private void SetCursor(Texture2D cursor)
        {
            Utils.SetCursor(cursor, (cursor != null) ? _cursorOffset : Vector2.zero, GetInstanceID().ToString());
        }

        protected Vector3 SnapPosition(Vector3 position)
        {
            // Axis lock example: start (100, 100) and target (160, 120) give diff (60, 20); x
            // dominates, so the result is (160, 100).
            if (ShortcutManager.ShiftPressed)
            {
                var diff = position - PositionAtDragStart;
                if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
                {
                    position = PositionAtDragStart + new Vector3(diff.x, 0, 0);
                }
                else
                {
                    position = PositionAtDragStart + new Vector3(0, diff.y, 0);
                }
            }
            if (!_snap || ShortcutManager.AltPressed)
            {
                return position;
            }
            Rect limit;
            switch (_mode)
            {
                case EDragMode.KeepInScreen:
                    limit = CanvasCoords.ScreenRect;
                    break;

                case EDragMode.KeepInParent:
                    limit = DragModeParent.GetComponent<RectTransform>().GetWorldRect();
                    break;

                default:
                    return position;
            }
            var itemRect = _rectTransform.GetBounds();
            itemRect.x += position.x - _rectTransform.position.x;
            itemRect.y += position.y - _rectTransform.position.y;
            float[] sides = { 0, 0.5F, 1 };
            foreach (var itemSep in sides)
            {
                foreach (var canvasSep in sides)
                {
                    // Example: with the limit at x 0 and width 1000, and the item's left edge at
                    // 7, delta is 7 against the limit's left edge, so position.x drops by 7. The
                    // break ends only the inner loop, so the next item line is still tested
                    // against the unshifted itemRect.
                    var delta = (itemRect.x + itemRect.width * itemSep) - limit.x - limit.width * canvasSep;
                    if (Mathf.Abs(delta) <= SNAP_SENSIBILITY)
                    {
                        position.x -= delta;
                        break;
                    }
                }
            }
            foreach (var itemSep in sides)
            {
                foreach (var canvasSep in sides)
                {
                    var delta = (itemRect.y + itemRect.height * itemSep) - limit.y - limit.height * canvasSep;
                    if (Mathf.Abs(delta) < SNAP_SENSIBILITY)
                    {
                        position.y -= delta;
                        break;
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Links the x and y sources to the internal values with the given bind type and registers
        /// both through AddBind. It returns them as x, then y, and keeps the collector for later
        /// end-of-drag writes.
        /// </summary>
        public ValueDataBind<float>[] ValueDataBind(FloatData xSource, FloatData ySource, CommandCollector collector, EBindType type = EBindType.TwoWay)
        {
            _collector = collector;
            var binds = new ValueDataBind<float>[2];
            binds[0] = new ValueDataBind<float>(xSource, _xPos, type);
            binds[1] = new ValueDataBind<float>(ySource, _yPos, type);
            foreach (var bind in binds)
            {
                AddBind(bind);
            }
            return binds;
        }

        private void Source_OnValueChanged(IObservableValue<float> sender, float oldValue, float newValue)
        {
            // Uses the parent's own width (screenRelative true), which makes this the inverse of
            // GetRelativePosition: relative x 1, pivot 0.5 and free width 800 give anchored x 400.
            _rectTransform.anchoredPosition = SetRelativePosition(new Vector2(_xPos.Value, _yPos.Value), true);
        }
    }
}
