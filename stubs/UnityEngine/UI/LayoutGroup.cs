// Stand-in for the Unity engine: LayoutGroup and the horizontal, vertical and grid layout groups.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the components that place the children of their rect. The children taking part
    /// are collected in rectChildren by CalculateLayoutInputHorizontal.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        protected RectOffset m_Padding = new RectOffset();
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
        private Vector2 _totalMinSize = Vector2.zero;
        private Vector2 _totalPreferredSize = Vector2.zero;
        private Vector2 _totalFlexibleSize = Vector2.zero;

        public RectOffset padding
        {
            get => m_Padding;
            set => SetProperty(ref m_Padding, value);
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => SetProperty(ref m_ChildAlignment, value);
        }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => _rectChildren;

        public virtual float minWidth => _totalMinSize.x;
        public virtual float preferredWidth => _totalPreferredSize.x;
        public virtual float flexibleWidth => _totalFlexibleSize.x;
        public virtual float minHeight => _totalMinSize.y;
        public virtual float preferredHeight => _totalPreferredSize.y;
        public virtual float flexibleHeight => _totalFlexibleSize.y;
        public virtual int layoutPriority => 0;

        /// <summary>
        /// Collects the active children that do not ignore layout.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            _rectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                bool ignored = false;
                foreach (var component in child.GetComponents<Component>())
                {
                    if (component is ILayoutIgnorer ignorer && ignorer.ignoreLayout && (!(component is Behaviour behaviour) || behaviour.enabled))
                    {
                        ignored = true;
                        break;
                    }
                }
                if (!ignored)
                {
                    _rectChildren.Add(child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _totalMinSize[axis] = totalMin;
            _totalPreferredSize[axis] = totalPreferred;
            _totalFlexibleSize[axis] = totalFlexible;
        }

        /// <summary>
        /// Where content of the given size starts on the axis, after the padding and the share of
        /// the free space that childAlignment puts before it (none, half or all).
        /// </summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplusSpace = rectTransform.rect.size[axis] - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        /// <summary>
        /// 0, 0.5 or 1: left, center or right on axis 0; top, middle or bottom on axis 1.
        /// </summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            int alignment = (int)childAlignment;
            return axis == 0 ? (alignment % 3) * 0.5f : (alignment / 3) * 0.5f;
        }

        /// <summary>
        /// Places the child at a distance from the top left corner of this rect, keeping its size.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        }

        /// <summary>
        /// Places and sizes the child at a distance from the top left corner of this rect: its
        /// anchors go to that corner, so the position is measured from it.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            var sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            var anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Sets the field and rebuilds the layout when the value changes.
        /// </summary>
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
            {
                return;
            }
            currentValue = newValue;
            SetDirty();
        }

        protected void SetDirty()
        {
            if (IsActive() && rectTransform != null)
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }
    }

    /// <summary>
    /// Places the children one after the other, with spacing, along one axis.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float _spacing;
        private bool _childForceExpandWidth = true;
        private bool _childForceExpandHeight = true;
        private bool _childControlWidth = true;
        private bool _childControlHeight = true;
        private bool _reverseArrangement;

        public float spacing
        {
            get => _spacing;
            set => SetProperty(ref _spacing, value);
        }

        public bool childForceExpandWidth
        {
            get => _childForceExpandWidth;
            set => SetProperty(ref _childForceExpandWidth, value);
        }

        public bool childForceExpandHeight
        {
            get => _childForceExpandHeight;
            set => SetProperty(ref _childForceExpandHeight, value);
        }

        public bool childControlWidth
        {
            get => _childControlWidth;
            set => SetProperty(ref _childControlWidth, value);
        }

        public bool childControlHeight
        {
            get => _childControlHeight;
            set => SetProperty(ref _childControlHeight, value);
        }

        /// <summary>
        /// Places the last child first.
        /// </summary>
        public bool reverseArrangement
        {
            get => _reverseArrangement;
            set => SetProperty(ref _reverseArrangement, value);
        }

        /// <summary>
        /// Along the layout axis the sizes add up with the spacing; across it the largest child
        /// counts. Padding is added to both.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool alongLayoutAxis = (axis == 1) == isVertical;
            float totalMin = 0f;
            float totalPreferred = 0f;
            float totalFlexible = 0f;
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                if (alongLayoutAxis)
                {
                    totalMin += min;
                    totalPreferred += preferred;
                    totalFlexible += flexible;
                }
                else
                {
                    totalMin = Mathf.Max(totalMin, min);
                    totalPreferred = Mathf.Max(totalPreferred, preferred);
                    totalFlexible = Mathf.Max(totalFlexible, flexible);
                }
            }
            if (alongLayoutAxis && rectChildren.Count > 0)
            {
                totalMin += spacing * (rectChildren.Count - 1);
                totalPreferred += spacing * (rectChildren.Count - 1);
            }
            SetLayoutInputForAxis(totalMin + combinedPadding, Mathf.Max(totalMin, totalPreferred) + combinedPadding, totalFlexible, axis);
        }

        /// <summary>
        /// Along the layout axis each child gets its size, one after the other, the whole row
        /// aligned by childAlignment. Across it, a child fills the inner size when forced to expand.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
            bool forceExpand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            bool alongLayoutAxis = (axis == 1) == isVertical;
            float innerSize = rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);

            var children = new List<RectTransform>(rectChildren);
            if (reverseArrangement)
            {
                children.Reverse();
            }

            if (!alongLayoutAxis)
            {
                foreach (var child in children)
                {
                    GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                    float size = forceExpand || flexible > 0f ? Mathf.Max(min, innerSize) : preferred;
                    if (controlSize)
                    {
                        SetChildAlongAxis(child, axis, GetStartOffset(axis, size), size);
                    }
                    else
                    {
                        SetChildAlongAxis(child, axis, GetStartOffset(axis, child.sizeDelta[axis]));
                    }
                }
                return;
            }

            var sizes = new List<float>();
            float total = 0f;
            float totalFlexible = 0f;
            foreach (var child in children)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                sizes.Add(preferred);
                total += preferred;
                totalFlexible += flexible;
            }
            total += spacing * Mathf.Max(0, children.Count - 1);

            // Free space goes to the flexible children when they are sized here, otherwise it
            // is left around the row by the alignment.
            float surplus = innerSize - total;
            float position = GetStartOffset(axis, total);
            if (controlSize && surplus > 0f && totalFlexible > 0f)
            {
                position = axis == 0 ? padding.left : padding.top;
                for (int i = 0; i < children.Count; i++)
                {
                    GetChildSizes(children[i], axis, out float min, out float preferred, out float flexible);
                    sizes[i] += surplus * flexible / totalFlexible;
                }
            }

            for (int i = 0; i < children.Count; i++)
            {
                if (controlSize)
                {
                    SetChildAlongAxis(children[i], axis, position, sizes[i]);
                }
                else
                {
                    SetChildAlongAxis(children[i], axis, position);
                }
                position += sizes[i] + spacing;
            }
        }

        private void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
            bool forceExpand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            if (controlSize)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0f;
            }
            if (forceExpand)
            {
                flexible = Mathf.Max(flexible, 1f);
            }
        }
    }

    /// <summary>
    /// Places the children in a row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, false);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, false);
        }
    }

    /// <summary>
    /// Places the children in a column.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }

    /// <summary>
    /// Places the children in cells of one size, row by row from the top left.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        private Vector2 _cellSize = new Vector2(100f, 100f);
        private Vector2 _spacing = Vector2.zero;
        private Constraint _constraint = Constraint.Flexible;
        private int _constraintCount = 2;

        public Vector2 cellSize
        {
            get => _cellSize;
            set => SetProperty(ref _cellSize, value);
        }

        public Vector2 spacing
        {
            get => _spacing;
            set => SetProperty(ref _spacing, value);
        }

        public Constraint constraint
        {
            get => _constraint;
            set => SetProperty(ref _constraint, value);
        }

        /// <summary>
        /// Columns or rows of the fixed constraints; at least 1.
        /// </summary>
        public int constraintCount
        {
            get => _constraintCount;
            set => SetProperty(ref _constraintCount, Mathf.Max(1, value));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int columns = GetColumnCount();
            float width = padding.horizontal + columns * cellSize.x + Mathf.Max(0, columns - 1) * spacing.x;
            SetLayoutInputForAxis(width, width, -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int rows = GetRowCount(GetColumnCount());
            float height = padding.vertical + rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y;
            SetLayoutInputForAxis(height, height, -1f, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            int columns = GetColumnCount();
            int rows = GetRowCount(columns);
            float required = axis == 0
                ? Mathf.Min(columns, rectChildren.Count) * cellSize.x + Mathf.Max(0, Mathf.Min(columns, rectChildren.Count) - 1) * spacing.x
                : rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y;
            float start = GetStartOffset(axis, required);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                int cell = axis == 0 ? i % columns : i / columns;
                SetChildAlongAxis(rectChildren[i], axis, start + cell * (cellSize[axis] + spacing[axis]), cellSize[axis]);
            }
        }

        /// <summary>
        /// The fixed count, or as many columns as fit in the width (at least one).
        /// </summary>
        private int GetColumnCount()
        {
            int count = Mathf.Max(1, rectChildren.Count);
            switch (constraint)
            {
                case Constraint.FixedColumnCount:
                    return constraintCount;
                case Constraint.FixedRowCount:
                    return Mathf.CeilToInt(count / (float)constraintCount);
                default:
                    if (cellSize.x + spacing.x <= 0f)
                    {
                        return count;
                    }
                    float width = rectTransform.rect.size.x - padding.horizontal;
                    return Mathf.Clamp(Mathf.FloorToInt((width + spacing.x + 0.001f) / (cellSize.x + spacing.x)), 1, count);
            }
        }

        private int GetRowCount(int columns)
        {
            return Mathf.Max(1, Mathf.CeilToInt(rectChildren.Count / (float)columns));
        }
    }
}
