/*
 * Base for movable UI items. It caches the RectTransform and checks the rect against a limit
 * chosen by the drag mode: the screen, the parent, or none. It also converts between
 * anchoredPosition and parent-relative fractions in both directions. GetRelativePosition and the
 * screen-relative SetRelativePosition undo each other, so a position can be stored as two
 * fractions and restored.
 */
using UnityEngine;

namespace SYDENOR
{
    public abstract class UIEditableItem : BoundBehaviour
    {
        public enum EDragMode
        {
            Free,
            KeepInScreen,
            KeepInParent,
        }

        [SerializeField] protected EDragMode _mode = EDragMode.KeepInScreen;

        protected RectTransform _rectTransform;
        private Transform _dragModeParent;
        [SerializeField] private RectOffset _limitOffset;
        [SerializeField] private RectOffset _limitRelativeOffset;

        /// <summary>
        /// Falls back to the transform's current parent while no explicit parent has been set.
        /// </summary>
        public Transform DragModeParent
        {
            get
            {
                if (_dragModeParent == null)
                {
                    return transform.parent;
                }
                return _dragModeParent;
            }
            set
            {
                _dragModeParent = value;
            }
        }

        /// <summary>
        /// Subclasses hook in through OnAwake, which runs only after the RectTransform is cached;
        /// the cast needs the object to carry a RectTransform.
        /// </summary>
        private void Awake()
        {
            if (_rectTransform == null)
            {
                _rectTransform = (RectTransform)transform;
            }
            OnAwake();
        }

        protected virtual void OnAwake() { }

        /// <summary>
        /// Returns true when the mode is Free or the bounds already lie inside the limit; otherwise
        /// it returns false, with delta as the world move that brings them inside. Example: limit x
        /// 0, width 1000, and an item 200 wide at x 900 give a corrected x of 800 and delta x -100.
        /// </summary>
        public bool CheckPosition(out Vector3 delta)
        {
            delta = Vector3.zero;
            if (_mode == EDragMode.Free)
            {
                return true;
            }

            var worldBounds = _rectTransform.GetBounds();
            Rect destRect = new Rect();
            if (_mode == EDragMode.KeepInScreen)
            {
                destRect = CanvasCoords.ScreenRect;
            }
            else if (_mode == EDragMode.KeepInParent)
            {
                destRect = DragModeParent.GetComponent<RectTransform>().GetWorldRect();
            }
            // Each margin adds a fixed offset scaled by world scale to a fraction of the item's
            // own size, and shrinks the limit from that side.
            var left = _limitOffset.left * transform.lossyScale.x + _limitRelativeOffset.left * worldBounds.width;
            var right = _limitOffset.right * transform.lossyScale.x + _limitRelativeOffset.right * worldBounds.width;
            var top = _limitOffset.top * transform.lossyScale.y + _limitRelativeOffset.top * worldBounds.height;
            var bottom = _limitOffset.bottom * transform.lossyScale.y + _limitRelativeOffset.bottom * worldBounds.height;

            destRect = new Rect(destRect.x + left, destRect.y + bottom, destRect.width - left - right, destRect.height - top - bottom);

            // An item larger than the limit cannot fit, so false is returned with delta still
            // zero.
            if (destRect.height < worldBounds.height || destRect.width < worldBounds.width)
            {
                return false;
            }

            var correctedPosition = new Vector2(
                destRect.width >= worldBounds.width ?
                    Mathf.Clamp(worldBounds.x, destRect.x, destRect.x + destRect.width - worldBounds.width) :
                    Mathf.Clamp(worldBounds.x, destRect.x + destRect.width - worldBounds.width, destRect.x),
                destRect.height >= worldBounds.height ?
                    Mathf.Clamp(worldBounds.y, destRect.y, destRect.y + destRect.height - worldBounds.height) :
                    Mathf.Clamp(worldBounds.y, destRect.y + destRect.height - worldBounds.height, destRect.y));

            delta = correctedPosition - worldBounds.position;
            return correctedPosition == worldBounds.position;
        }

        protected Vector2 GetRelativePosition()
        {
            var parentRect = transform.parent.GetComponent<RectTransform>().rect;
            // Free space is the parent size minus the item size; when it is zero, the item fills
            // that axis and the fraction is 0.5.
            var parentSize = new Vector2(parentRect.width - _rectTransform.rect.width, parentRect.height - _rectTransform.rect.height);

            // Example: free width 800 and pivot 0.5 give 0.5 for anchored x 0 and 1 for anchored x
            // 400. The y value is flipped so that 0 is the top.
            return new Vector2(
                parentSize.x == 0 ? 0.5F : (_rectTransform.anchoredPosition.x / parentSize.x + _rectTransform.pivot.x),
                parentSize.y == 0 ? 0.5F : (1 - (_rectTransform.anchoredPosition.y / parentSize.y + _rectTransform.pivot.y)));
        }

        protected Vector2 SetRelativePosition(Vector2 relativePos, bool screenRelative)
        {
            return SetRelativePosition(relativePos, _rectTransform.rect.size, screenRelative);
        }

        protected Vector2 SetRelativePosition(Vector2 relativePos, Vector2 itemSize, bool screenRelative)
        {
            var parentRect = transform.parent.GetComponent<RectTransform>();
            // With screenRelative false, the width comes from the parent height at a 16:9 ratio
            // instead of the parent's own width.
            var parentSize = new Vector2((screenRelative ? parentRect.rect.width : parentRect.rect.height / 9F * 16F) - itemSize.x, parentRect.rect.height - itemSize.y);
            return new Vector2((relativePos.x - _rectTransform.pivot.x) * parentSize.x, (1 - relativePos.y - _rectTransform.pivot.y) * parentSize.y);
        }

        protected Vector2 GetRelativeSize()
        {
            var parentRect = transform.parent.GetComponent<RectTransform>().rect;
            return new Vector2(_rectTransform.rect.width / parentRect.width, _rectTransform.rect.height / parentRect.height);
        }

        /// <summary>
        /// Width scales the parent height at 16:9, and height scales the parent height.
        /// </summary>
        protected Vector2 SetRelativeSize(Vector2 relative)
        {
            var parentRect = transform.parent.GetComponent<RectTransform>();
            return new Vector2(
                relative.x * parentRect.rect.height / 9F * 16F,
                relative.y * parentRect.rect.height);
        }

        protected float GetRotation()
        {
            return _rectTransform.eulerAngles.z;
        }

        /// <summary>
        /// Only builds new euler angles with z replaced; the caller must assign them.
        /// </summary>
        protected Vector3 SetRotation(float value)
        {
            return new Vector3(_rectTransform.eulerAngles.x, _rectTransform.eulerAngles.y, value);
        }
    }
}
