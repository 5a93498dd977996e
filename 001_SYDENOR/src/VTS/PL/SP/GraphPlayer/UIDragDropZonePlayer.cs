/*
 * One drop zone in the drag-and-drop player. Each zone keeps the items placed in it, an ID and an
 * order. Zone 0 is where CreateItem places every item first. While the parent player reports a
 * drag, Update tests the mouse position against the zone's world rect to set Hovered. The hover
 * highlight only appears on zones with a nonzero ID. GetInsidePosition clamps a dragged item so it
 * lies fully inside the zone's frame. UIDragDropPlayer reads Hovered, the item list and the order
 * number when checking answers and enabling its button.
 */
using System;
using System.Collections.Generic;
using SYDENOR.VTS.Avatars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIDragDropZonePlayer : MonoBehaviour{
        [SerializeField]
        public GameObject HoverObject;
        
        [SerializeField]
        public GameObject VisibleLocationHover;
        [SerializeField]
        public GameObject ReorderModeNumber;
        [SerializeField]
        public TMP_Text ReorderModeNumberText;
        
        [SerializeField] 
        public GridLayoutGroup Grid;

        [SerializeField] 
        private Sprite RoundBackground;
         
        /// <summary>
        /// Items currently placed in this zone. ItemsIsEmpty checks this list and AddTarget appends
        /// to it.
        /// </summary>
        public List<UIDragDropItemPlayer> _items;
        /// <summary>
        /// When set, adding an item first calls SetGroup(null) on the last item already in the
        /// zone.
        /// </summary>
        public bool onlyOneItem;
        private bool _hovered;
        public bool Hovered
        {
            get => _hovered;
            set
            {
                // The guard avoids toggling the GameObject every frame, because Update assigns
                // this on every frame.
                if (_hovered != value)
                {
                    _hovered = value;
                    // Zone 0 never shows its hover highlight.
                    if (ID != 0)
                    {
                        HoverObject.SetActive(_hovered);
                    }
                }
            }
        }
        public UIDragDropPlayer UIPlayer;
        public int ID;
        public int Order;
        public void Init(UIDragDropPlayer player, int id, bool visible)
        {
            UIPlayer = player;
            ID = id;
            Order = 0;
            VisibleLocationHover.SetActive(visible);
            Hovered = false;
            HoverObject.SetActive(false);
            // Round sprites are used only when the item shape is not square, the location is
            // visible and media can appear.
            if (!UIPlayer.DisplayShape && visible && UIPlayer.DisplayData != 0)
            {
                HoverObject.GetComponent<Image>().sprite = RoundBackground;
                VisibleLocationHover.GetComponent<Image>().sprite = RoundBackground;
            }
            
            if (AppInfos.OpenXR)
            {
                // Under OpenXR the number text becomes white but keeps its alpha.
                Color c = Color.white;
                c.a = ReorderModeNumberText.color.a;
                ReorderModeNumberText.color = c;
            }
        }
        
        private void Update()
        {
            if (!UIPlayer.IsDragging)
            {
                // Outside a drag, hover is cleared so no zone stays highlighted.
                Hovered = false;
                return;
            }
            
            Rect tmpRect = GetComponent<RectTransform>().GetWorldRect();
            // The mouse position is converted to canvas coordinates before it is compared with the
            // zone's world rect.
            Hovered = tmpRect.Contains(CanvasCoords.ConvertPos(Input.mousePosition));
        }
        
        public void AddTarget(UIDragDropItemPlayer item)
        {
            if (onlyOneItem && _items.Count >= 1)
            {
                _items.GetLast().SetGroup(null);
            }
            _items.Add(item);
        }
        
        public void RemoveTarget(UIDragDropItemPlayer item)
        {
            _items.Remove(item);
        }

        public Vector3 GetInsidePosition(RectTransform source)
        {
            // The frame is the rect of the hover object's parent.
            Rect frame = HoverObject.transform.parent.GetComponent<RectTransform>().GetWorldRect();
            
            // Get the real world size of the dragged object
            Vector3 tmp = source.localScale;
            // The scale is briefly reset to one to measure the item's unscaled world size, then
            // restored.
            source.localScale = Vector3.one;
            Vector2 srcRealSize = source.GetWorldRect().size;
            
            source.localScale = tmp;
            
            // Example: a frame with xMin 0 and width 100 and an item 20 wide clamp x to the range
            // 10 to 90.
            float x_min = frame.xMin + srcRealSize.x / 2;
            float y_min = frame.yMin + srcRealSize.y / 2;

            // The z position is the zone's z with controller input, otherwise 0.
            float z_pos = AppInfos.useControllerInput ? transform.position.z : 0;
            
            return new Vector3(
            Mathf.Clamp(source.position.x, x_min, x_min + (frame.width  -  srcRealSize.x)),
            Mathf.Clamp(source.position.y, y_min, y_min + (frame.height -  srcRealSize.y)),
            z_pos);
        }

        public void ShowNumberPanel(int index)
        {
            ReorderModeNumber.SetActive(true);
            // The display is 1-based: index 0 shows "1".
            ReorderModeNumberText.text = (index + 1).ToString();
        }

        public bool ItemsIsEmpty()
        {
            return _items.Count <= 0;
        }
    }
}
