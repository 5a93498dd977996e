/*
 * Builds one group of a drag-and-drop exercise from its zones. The first group gets a single
 * starting zone that holds the unplaced items. Its grid is sized for every displayed item through
 * SetGrid. Other groups get either one zone per item or one shared zone. InitGrid then lays those
 * zones out with the block's cell size and column search. Init must run before the other methods,
 * because they rely on UIPlayer, GroupData, ZonesList and firstZone.
 */
using SYDENOR.VTS.Graphs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIDragDropGroupPlayer : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text _text;
        [SerializeField] private Transform _zonesContainer;
        public List<UIDragDropZonePlayer> ZonesList;

        [SerializeField] private GridLayoutGroup _startGrid;
        [SerializeField] private GridLayoutGroup _dropZoneGrid;
        [SerializeField] GameObject _leftSeparator;
        [SerializeField] GameObject _topSeparator;

        public UIDragDropPlayer UIPlayer;
        public UIDragDropZonePlayer firstZone;

        public DragDropGroup GroupData;
        public int ID;

        public TMPro.TMP_Text Text
        {
            get
            {
                return _text;
            }
        }

        public GridLayoutGroup StartGrid
        {
            get
            {
                return _startGrid;
            }
        }

        public void Init(UIDragDropPlayer player, DragDropGroup group, int id, bool isFirst)
        {
            ZonesList = new List<UIDragDropZonePlayer>();
            UIPlayer = player;
            GroupData = group;
            ID = id;

            // With visible locations or reorder mode, a group with N items gets N zones ordered 1
            // to N. Otherwise it gets one zone that all of its items share.
            if (!isFirst)
            {
                if (UIPlayer.VisibleLocation || UIPlayer.ReorderMode)
                {
                    for (int i = 0; i < GroupData.Items.Count; i++)
                    {
                        CreateZones(i, true);
                    }
                }
                else
                {
                    CreateZones();
                }
            }
            else
            {
                firstZone = CreateZones();
            }

            if (GroupData != null)
            {
                _text.VariableTextBind(GroupData.Text);
            }
        }

        public void InitGrid(bool reorderMode)
        {
            _dropZoneGrid.enabled = true;
            // The cell size is the one the block last computed in SetGridCellsDimensions. Until
            // that method runs, the size is a zero vector.
            _dropZoneGrid.cellSize = UIPlayer.Block.CellSize;
            if (AppInfos.MobileDevice)
            {
                _dropZoneGrid.padding = new RectOffset(0, 0, 0, 0);
                _dropZoneGrid.spacing = new Vector2(4f, 4f);
            }

            var gridRect = _dropZoneGrid.GetComponent<RectTransform>().rect;
            float gridWidth = gridRect.width - (_dropZoneGrid.padding.left + _dropZoneGrid.padding.right);
            float gridHeight = gridRect.height - (_dropZoneGrid.padding.top + _dropZoneGrid.padding.bottom);
            // The ratio follows the same rule as in the block, so drop-zone cells match the shape
            // of the item cells.
            float ratio = UIPlayer.DisplayData == 0 ? 4f : 1f;

            int columns = UIPlayer.Block.FindColumnCount(_dropZoneGrid, gridWidth, gridHeight, ratio, GroupData.Items.Count);

            // The column count is limited to the group's item count, so a group of 2 never gets 3
            // columns.
            _dropZoneGrid.constraintCount = Mathf.Min(columns, GroupData.Items.Count);

            int ind = 0;
            foreach (UIDragDropZonePlayer zone in ZonesList)
            {
                if (reorderMode)
                {
                    // In reorder mode the number panels receive indices starting at 0, while zone
                    // Order values start at 1.
                    zone.ShowNumberPanel(ind);
                }
                // Every zone in the group is set to hold a single item, whether or not reorder
                // mode is on.
                zone.onlyOneItem = true;
                ind++;
            }
        }

        private UIDragDropZonePlayer CreateZones(int order = 0, bool visible = false)
        {
            UIDragDropZonePlayer Zone = Prefabs.Instantiate<UIDragDropZonePlayer>();
            _zonesContainer.AddChildNormalized(Zone, true);
            Zone.transform.FitParentRect();
            Zone.transform.localEulerAngles = Vector3.zero;
            Zone.Init(UIPlayer, ID, visible);
            if (visible)
            {
                // Only visible zones get an Order, so a single shared zone keeps the default of 0.
                Zone.Order = order + 1;
            }
            ZonesList.Add(Zone);

            return Zone;
        }

        internal void ActivateSeparator(bool b)
        {
            // True shows the left separator and false the top one. Neither separator is ever
            // hidden here.
            if (b)
            {
                _leftSeparator.SetActive(true);
            }
            else
            {
                _topSeparator.SetActive(true);
            }
        }

        internal void SetGrid()
        {
            firstZone.HoverObject.SetActive(true);
            // The starting zone's grid object gets a GridLayoutGroup if it lacks one, and that
            // grid is sized for all displayed items, not just this group's items.
            _startGrid = firstZone.Grid.GetOrAddComponent<GridLayoutGroup>();
            _startGrid.enabled = true;
            if (AppInfos.MobileDevice)
            {
                _startGrid.padding = new RectOffset(0, 0, 0, 0);
                _startGrid.spacing = new Vector2(4f, 4f);
            }
            UIPlayer.Block.SetGridCellsDimensions(_startGrid, UIPlayer.Block.ItemsToDisplay.Count, UIPlayer.DisplayData);
        }
    }
}
