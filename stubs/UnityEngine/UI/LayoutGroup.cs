// Stand-in for the Unity engine: LayoutGroup and the horizontal, vertical and grid layout groups.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the components that place the children of their rect. Nothing is laid out here:
    /// the groups hold their settings, and subclasses find the helpers they place children with.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected RectOffset m_Padding = new RectOffset();

        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment { get; set; }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => _rectChildren;

        /// <summary>
        /// Collects the active children in rectChildren.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            _rectChildren.Clear();
            foreach (Transform child in rectTransform)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    _rectChildren.Add(child as RectTransform);
                }
            }
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        /// <summary>
        /// Nothing reads the layout sizes here.
        /// </summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
        }

        /// <summary>
        /// Where the content starts on the axis: after the left or top padding.
        /// </summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            return axis == 0 ? padding.left : padding.top;
        }

        /// <summary>
        /// Sets the child's size on the axis and its position, measured right or down from the top
        /// left corner.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (axis == 0)
            {
                rect.sizeDelta = new Vector2(size, rect.sizeDelta.y);
                rect.anchoredPosition = new Vector2(pos, rect.anchoredPosition.y);
            }
            else
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -pos);
            }
        }

        /// <summary>
        /// Sets the field.
        /// </summary>
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            currentValue = newValue;
        }
    }

    /// <summary>
    /// Places the children one after the other, with spacing, along one axis.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        /// <summary>
        /// Places the last child first.
        /// </summary>
        public bool reverseArrangement { get; set; }
    }

    /// <summary>
    /// Places the children in a row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// Places the children in a column.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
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

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        /// <summary>
        /// Columns or rows of the fixed constraints.
        /// </summary>
        public int constraintCount { get; set; } = 2;
    }
}
