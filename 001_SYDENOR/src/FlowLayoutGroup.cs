/*
 * Lays out children in rows that wrap to a new line when the next child would pass the inner
 * width, or in columns that wrap at the inner height when Horizontal is false. Each child keeps
 * its own rect size. CellSize only feeds the reported min and preferred sizes and the alignment
 * offset. Unity's layout system first calls the CalculateLayoutInput methods and then the
 * SetLayout methods, and both SetLayout passes run the same full placement. When _widthFit or
 * _heightFit is set, the group also resizes its own RectTransform to fit the placed children, and
 * it registers that size with _tracker as driven.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SYDENOR
{
    [AddComponentMenu("Layout/Flow Layout Group", 153)]
    public class FlowLayoutGroup : LayoutGroup
    {
        public enum ECorner
        {
            UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3
        }

        public enum EConstraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        protected Vector2 _cellSize         = new Vector2(100, 100);
        [SerializeField] protected Vector2    _spacing          = Vector2.zero;
        [SerializeField] protected bool       _horizontal       = true;
        [SerializeField] protected bool       _widthFit         = true;
        [SerializeField] protected bool       _heightFit        = true;

        public Vector2 CellSize
        {
            get => _cellSize;
            set => SetProperty(ref _cellSize, value);
        }
        public Vector2 Spacing
        {
            get => _spacing;
            set => SetProperty(ref _spacing, value);
        }
        public bool Horizontal
        {
            get => _horizontal;
            set => SetProperty(ref _horizontal, value);
        }

        // TRACKER
        private DrivenRectTransformTracker _tracker = new DrivenRectTransformTracker();

        private float _lastMax;

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            int minColumns = 0;
            int preferredColumns = 0;
            {
                minColumns = 1;
                // Preferred width aims at a square grid: 10 children give ceil(sqrt(10)) = 4
                // columns, so with CellSize.x 100 and no spacing the preferred width is 400 plus
                // horizontal padding.
                preferredColumns = (int) Mathf.Ceil(Mathf.Sqrt(rectChildren.Count));
            }

            // Minimum is one cell wide, and a flexible size of -1 leaves flexible width unset.
            SetLayoutInputForAxis(padding.horizontal + (CellSize.x + Spacing.x) * minColumns - Spacing.x,
                padding.horizontal + (CellSize.x + Spacing.x) * preferredColumns - Spacing.x, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int minRows = 1; 
            // Min and preferred height are both a single row of CellSize.y, whatever the child
            // count.
            float preferredHeight = padding.vertical + (CellSize.y + Spacing.y) * minRows - Spacing.y;
            SetLayoutInputForAxis(preferredHeight, preferredHeight, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            // Both passes call the same routine because it sets the x and y positions of every
            // child at once.
            SetCellsAlongAxis();
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis();
        }

        private void SetCellsAlongAxis()
        {
            int columnCount = 0;
            int rowCount = 0;
            float maxX = 0;
            float maxY = 0;
            _lastMax = 0;

            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            // Estimates how many CellSize cells fit across the inner width. The 0.001 absorbs
            // float error at an exact fit: width 330, padding 10, cell 100 and spacing 10 give
            // (330 - 10 + 10 + 0.001) / 110, which floors to 3. A zero or negative step counts as
            // unlimited.
            int cellsPerMainAxis = 1;
            int actualCellCountX = 1;

            //Decide
            if (CellSize.x + Spacing.x <= 0)
                cellsPerMainAxis = int.MaxValue;
            else
                cellsPerMainAxis = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + Spacing.x + 0.001f) / (CellSize.x + Spacing.x)));

            int actualCellCountY = 1;
            if (CellSize.y + Spacing.y <= 0)
                actualCellCountY = int.MaxValue;
            else
                actualCellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + Spacing.y + 0.001f) / (CellSize.y + Spacing.y)));


            columnCount = cellsPerMainAxis;

            // Column and row estimates are clamped so the block never claims more cells than there
            // are children. These estimates only size requiredSpace for alignment.
            actualCellCountX = Mathf.Clamp(cellsPerMainAxis, 1, rectChildren.Count);
            rowCount = Mathf.Clamp(actualCellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)columnCount));
            Vector2 requiredSpace = new Vector2(actualCellCountX * CellSize.x + (actualCellCountX - 1) * Spacing.x, rowCount * CellSize.y + (rowCount - 1) * Spacing.y);

            // GetStartOffset turns the estimated block size into a starting offset per axis, so
            // childAlignment is applied from the CellSize grid and not from the real child sizes.
            Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
           
            float x = 0f;
            float y = 0f;


            Vector2 space = Vector2.zero;
            // Each child is set at the running x and y with its own width and height, and then the
            // cursor moves past it. _lastMax keeps the largest cross-axis size in the current
            // line, so the next line starts below the tallest child.
            for (int i = 0; i < rectChildren.Count; i++)
            {

                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + x, rectChildren[i].rect.size.x);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + y, rectChildren[i].rect.size.y);

                space = Spacing;

                if (Horizontal)
                {
                    x += rectChildren[i].rect.width + space[0];

                    if (rectChildren[i].rect.height > _lastMax)
                    {
                        _lastMax = rectChildren[i].rect.height;
                    }

                    // The wrap test counts the next child and the spacing after it. With a width
                    // of 320, no padding, spacing 10 and children 100 wide, x is 220 after two
                    // children, and 220 + 100 + 10 = 330 > 320, so the third child starts a new
                    // row.
                    if (i < rectChildren.Count - 1 && x + rectChildren[i + 1].rect.width + space[0] > width - padding.horizontal)
                    {
                        maxX = Mathf.Max(maxX, x);
                        x = 0;
                        y += _lastMax + space[1];
                        _lastMax = 0;
                    }
                }
                else
                {
                    y += rectChildren[i].rect.height + space[1];

                    if (rectChildren[i].rect.width > _lastMax)
                    {
                        _lastMax = rectChildren[i].rect.width;
                    }

                    // Mirror of the horizontal case: the cursor moves down, and when the next
                    // child would pass the inner height it jumps to a new column, offset by the
                    // widest child so far.
                    if (i < rectChildren.Count - 1 && y + rectChildren[i + 1].rect.height + space[1] > height - padding.vertical)
                    {
                        maxY = Mathf.Max(maxY, y);
                        y = 0;
                        x += _lastMax + space[0];
                        _lastMax = 0;
                    }
                }
            }

            // The last line was never closed inside the loop, so its extent is added here. The
            // main-axis cursor already holds the spacing after the final child.
            if (Horizontal)
            {
                maxX = Mathf.Max(maxX, x);
                maxY = y + _lastMax;
            }
            else
            {
                maxY = Mathf.Max(maxY, y);
                maxX = x + _lastMax;
            }

            // Clearing and re-adding on each pass keeps sizeDelta marked as driven only on the
            // axes being fitted. Clearing it when disabled hands those values back to manual
            // editing.
            _tracker.Clear();
            var sizedelta = rectTransform.sizeDelta;
            if (_widthFit)
            {
                sizedelta.x = maxX + m_Padding.horizontal;
                _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
            }

            if (_heightFit)
            {
                sizedelta.y = maxY + m_Padding.vertical;
                _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
            }

            rectTransform.sizeDelta = sizedelta;
        }

        protected override void OnDisable()
        {
            _tracker.Clear();
        }
    }
}
