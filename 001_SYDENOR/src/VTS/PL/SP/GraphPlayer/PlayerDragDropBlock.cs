/*
 * Prepares and lays out a drag-and-drop exercise. OnExecute hides the 360 display, locks looking
 * around, and flattens the model's groups and wrong items into one shuffled display list. It then
 * hands off to the displayable base, unless the list is empty. The UI objects call
 * SetGridCellsDimensions and FindColumnCount to size their grids. Those two methods try column
 * counts with GetCellSize until the chosen cell dimension stops growing. Exit restores
 * look-around.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    using VTS.Graphs;

    public class PlayerDragDropBlock : PlayerBlockDisplayable<PlayerDragDropBlock, DragDropBlock>
    {
        public ObservableList<DragDropItem> ItemsToDisplay { get; private set; }
        public Vector2 CellSize { get; private set; }
        public int ColumnCount { get; private set; }
        public int LineCount { get; private set; }

        public override void OnExecute()
        {
            _sim.Hide360Display();
            _sim.Allow360LookAround(false, false);
            ItemsToDisplay = new ObservableList<DragDropItem>();

            int performanceIndex = 0;
            // Group numbering starts at 1, because ParentID 0 is reserved for wrong items that
            // belong to no group.
            int i = 1;
            foreach (DragDropGroup group in Model.Groups)
            {
                int j = 1;
                foreach (DragDropItem item in group.Items)
                {
                    item.ParentID = i;
                    // Items are numbered by their position within their group only in reorder
                    // mode. PerformAnswer is a running index across all groups and wrong items.
                    if (Model.ReorderMode.Value)
                    {
                        item.Order = j;
                    }
                    ItemsToDisplay.Add(item);
                    ++j;
                    item.PerformAnswer = performanceIndex;
                    ++performanceIndex;
                }
                ++i;
            }

            if (Model.WrongItemsExist.Value)
            {
                foreach (DragDropItem item in Model.WrongItems)
                {
                    // The first wrong item with no text and no media ends the loop, so any wrong
                    // items after it are not shown.
                    if (string.IsNullOrEmpty(item.Text.GetText(true).Value) && string.IsNullOrEmpty(item.Media.Value))
                    {
                        break;
                    }
                    item.ParentID = 0;
                    ItemsToDisplay.Add(item);
                    item.PerformAnswer = performanceIndex;
                    ++performanceIndex;
                }
            }

            // The items are shuffled through a shuffled list of indices, and ItemsToDisplay is
            // replaced by the reordered copy.
            List<int> indexList = ListUtils.CreateRange(0, ItemsToDisplay.Count);
            indexList.Shuffle();
            ObservableList<DragDropItem> shuffleItemsList = new ObservableList<DragDropItem>();
            foreach (int index in indexList)
            {
                shuffleItemsList.Add(ItemsToDisplay[index]);
            }
            ItemsToDisplay = shuffleItemsList;

            // With nothing to display, the block completes through True without showing any UI.
            if (ItemsToDisplay.Count == 0)
            {
                TriggerOutput(EFlowOutput.True);
                return;
            }

            base.OnExecute();
        }

        public void SetGridCellsDimensions(GridLayoutGroup grid, int nbItems, int DisplayData)
        {
            var gridRect = grid.GetComponent<RectTransform>().rect;
            float gridWidth = gridRect.width - (grid.padding.left + grid.padding.right);
            float gridHeight = gridRect.height - (grid.padding.top + grid.padding.bottom);
            // Text-only display uses cells four times wider than tall; other modes use square
            // cells.
            float ratio = DisplayData == 0 ? 4f : 1f;

            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;

            int columns = FindColumnCount(grid, gridWidth, gridHeight, ratio, nbItems);

            ColumnCount = Mathf.Min(nbItems, columns);
            // This computes the ceiling of items per column. For example, 7 items in 3 columns
            // give 2 + 1 = 3 lines.
            LineCount = nbItems / ColumnCount + ((nbItems % ColumnCount == 0) ? 0 : 1);
            CellSize = GetCellSize(grid, nbItems, gridWidth, gridHeight, ColumnCount, ratio);
            grid.cellSize = CellSize;
            grid.constraintCount = ColumnCount;
        }

        private Vector2 GetCellSize(GridLayoutGroup grid, int nbItems, float gridWidth, float gridHeight, int columns, float ratio)
        {
            // Worked example: an 800x400 area, 10 spacing, 6 items, 3 columns and ratio 4 give 2
            // rows. Usable space is 780 by 390, so the cell is 260 wide and 65 tall. That fits,
            // because 130 is at most 390.
            int rows = Mathf.CeilToInt((float)nbItems / (float)columns);

            float reducedWidth = gridWidth - (columns - 1) * grid.spacing.x;
            float reducedHeight = gridHeight - (rows - 1) * grid.spacing.y;

            // When the spacing alone exceeds the area, a zero size is returned.
            if (reducedWidth < 0 || reducedHeight < 0)
            {
                return Vector2.zero;
            }

            float cellWidth = reducedWidth / columns;
            float cellHeight = cellWidth / ratio;

            // If rows of width-derived cells overflow vertically, the height becomes the limit and
            // the width follows from the ratio.
            if (cellHeight * rows > reducedHeight)
            {
                cellHeight = reducedHeight / rows;
                cellWidth = cellHeight * ratio;
            }
            return new Vector2(cellWidth, cellHeight);
        }


        public int FindColumnCount(GridLayoutGroup grid, float gridWidth, float gridHeight, float ratio, int nbItems)
        {
            var availableRect = new Vector2(0, 0);
            int columns = 1;
            Vector2 newRect;
            bool condition = false;

            // The loop tries 1 column, then 2, and so on. It compares cell width when DisplayMode
            // is set, and cell height otherwise, and stops at the first count that makes that
            // dimension shrink. If it never shrinks, the loop ends with nbItems + 1, which
            // SetGridCellsDimensions clamps to the item count.
            for (columns = 1; columns <= nbItems; columns++)
            {
                newRect = GetCellSize(grid, nbItems, gridWidth, gridHeight, columns, ratio);

                if (Model.DisplayMode.Value)
                {
                    condition = newRect.x >= availableRect.x;
                }
                else
                {
                    condition = newRect.y >= availableRect.y;
                }

                if (condition)
                {
                    availableRect = newRect;
                }
                else
                {
                    return columns > 1 ? columns - 1 : 1;
                }
            }

            return columns;
        }

        public override void Exit()
        {
            _sim.Allow360LookAround(true, false);
            base.Exit();
        }
    }
}
