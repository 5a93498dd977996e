// Stand-in for the Unity engine: RectTransform, the transform of every object, placed by anchors in its parent's rectangle.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A transform placed in the rectangle of its parent: anchors (fractions of the parent rectangle),
    /// a pivot (fraction of its own rectangle), the pivot's offset from the anchors and a size difference.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Horizontal or vertical axis.
        /// </summary>
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _anchoredPosition;
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => _anchorMin;
            set => _anchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set => _anchorMax = value;
        }

        public Vector2 anchoredPosition
        {
            get => _anchoredPosition;
            set => _anchoredPosition = value;
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => _pivot = value;
        }

        /// <summary>
        /// Offset of the lower left corner from the lower left anchor.
        /// </summary>
        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                var offset = value - offsetMin;
                _sizeDelta -= offset;
                _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        /// <summary>
        /// Offset of the upper right corner from the upper right anchor.
        /// </summary>
        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                var offset = value - offsetMax;
                _sizeDelta += offset;
                _anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        /// <summary>
        /// The rectangle in local space, around the pivot.
        /// </summary>
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize(), _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 ParentSize()
        {
            return _parent is RectTransform parentRect ? parentRect.rect.size : Vector2.zero;
        }

        /// <summary>
        /// Point of the parent's local space from which anchoredPosition counts.
        /// </summary>
        private Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform parentRect))
            {
                return Vector2.zero;
            }
            var parentArea = parentRect.rect;
            var anchor = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
            return parentArea.min + Vector2.Scale(parentArea.size, anchor);
        }

        internal override Vector3 GetLocalPosition()
        {
            var reference = AnchorReference();
            return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            var reference = AnchorReference();
            _anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            _localPosition.z = value.z;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var index = (int)axis;
            var delta = _sizeDelta;
            delta[index] = size - ParentSize()[index] * (_anchorMax[index] - _anchorMin[index]);
            _sizeDelta = delta;
        }

        public void ForceUpdateRectTransforms()
        {
        }

        /// <summary>
        /// The corners in local space: lower left, upper left, upper right, lower right.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var area = rect;
            fourCornersArray[0] = new Vector3(area.xMin, area.yMin, 0f);
            fourCornersArray[1] = new Vector3(area.xMin, area.yMax, 0f);
            fourCornersArray[2] = new Vector3(area.xMax, area.yMax, 0f);
            fourCornersArray[3] = new Vector3(area.xMax, area.yMin, 0f);
        }

        /// <summary>
        /// The corners in world space: lower left, upper left, upper right, lower right.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                return;
            }
            for (var i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }
    }
}
