/*
 * List item that can be dragged to reorder its list or moved into another list whose UIList shares
 * the same TypeID. Init takes the item out of layout: an invisible placeholder carrying the item's
 * LayoutElement sizes holds its slot in the container, and the item floats above as the last
 * sibling with ignoreLayout set. The layout group positions placeholders, and Update eases the
 * item toward its placeholder's position and size. During a drag the item follows the pointer, and
 * the placeholder is moved over hovered placeholders; StopDrag commits the final index through
 * Move or MoveToOtherList.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR
{
    /// <summary>
    /// UI item prefab script. Handles drag & drop.
    /// </summary>
    public abstract class UIDragDropObservableListItem<T> : UIObservableListItem<T>, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// When true, SetScale blends the item's whole sizeDelta toward the placeholder; when
        /// false, the placeholder's minimum size along the list axis follows the item instead.
        /// </summary>
        [SerializeField] private bool _fixedSize = true;

        /// <summary>
        /// When true, drag motion is driven from Update rather than OnDrag events; Init forces it
        /// off under controller input.
        /// </summary>
        [SerializeField] private bool _dragOnUpdate = false;
        [SerializeField] private bool _useScreenSpaceCamera = false;

        /// <summary>
        /// Resolved from the root canvas on first use and cached afterward; used only when
        /// _useScreenSpaceCamera is set.
        /// </summary>
        private Camera WorldCamera {
            get {
                if(_worldCamera == null)
                {
                    _worldCamera = GetComponentInParent<Canvas>().rootCanvas.worldCamera;
                }
                return _worldCamera;
            }
        }
        private Camera _worldCamera;
        
        private bool _dragFirstFrame;
        private bool _firstFrame = true;
        /// <summary>
        /// Pointer-to-item offset captured at drag start, so the grabbed point stays under the
        /// pointer instead of the item jumping to it.
        /// </summary>
        private Vector2 _dragOffset;

        // Dragging
        public RectTransform Placeholder => _placeholder;    // Current position of item while dragging
        protected RectTransform _placeholder;

        public bool Dragging { get; private set; }
        /// <summary>
        /// Hover detection recognises placeholders by this name substring, so every placeholder,
        /// including those of items in other lists, relies on keeping it.
        /// </summary>
        private const string PLACEHOLDER_NAME = "DragDropItem_PlaceHolder";
        protected bool _isDragAndDropLocked;

        // Movement within list
        private bool _moving;
        private bool _secondFrame;
        private float _startOpacity;
        private bool _horizontalList;
        private bool _verticalList;
        private CanvasGroup _canvasGroup;
        private RectTransform _transform;
        private LayoutElement _placeholderLayoutElem;
        private GameObject _lastSwitched;   // Used to avoid overswitching during OnDrag loop
        
        /// <summary>
        /// Reset at each drag start, set by the hover raycast to the last matching list, and read
        /// by StopDrag to pick the destination.
        /// </summary>
        private UIObservableList<T> _targetList;    // Current list target to switch on

        public override void Init(UIObservableList<T> parentList, int index)
        {
            // Base Init is not called, so this override assigns _parentList and wires the remove
            // button itself.
            _parentList = parentList;

            if(_defaultRemoveButton != null)
                _defaultRemoveButton.AddListener(Remove);

            // The item's LayoutElement sizes are copied onto the placeholder, and then the item is
            // told to ignore layout, so the layout group arranges placeholders while the item is
            // positioned by hand.
            LayoutElement layout = gameObject.GetOrAddComponent<LayoutElement>();
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            _transform = gameObject.GetComponent<RectTransform>();

            // Create source placeholder
            GameObject placeholderObj = new GameObject(PLACEHOLDER_NAME);
            _placeholder = placeholderObj.AddComponent<RectTransform>();
            _placeholder.pivot = _transform.pivot;
            placeholderObj.DeactivateRaycast();
            _placeholderLayoutElem = _placeholder.gameObject.AddComponent<LayoutElement>();
            _placeholderLayoutElem.minWidth = layout.minWidth;
            _placeholderLayoutElem.minHeight = layout.minHeight;
            _placeholderLayoutElem.preferredWidth = layout.preferredWidth;
            _placeholderLayoutElem.preferredHeight = layout.preferredHeight;
            _placeholderLayoutElem.flexibleWidth = layout.flexibleWidth;
            _placeholderLayoutElem.flexibleHeight = layout.flexibleHeight;
            _placeholderLayoutElem.ignoreLayout = false;
            layout.ignoreLayout = true;

            // Stable snap anchors to fix position into container while dragging
            _transform.anchorMin = new Vector2(0f, 1f);
            _transform.anchorMax = _transform.anchorMin;

            // Place placeholder at the item location
            _parentList.Container.transform.AddChildNormalized(_placeholder, true);
            _placeholder.localEulerAngles = Vector3.zero;
            _placeholder.SetSiblingIndex(index);
            _placeholder.gameObject.AddComponent<NonDrawingGraphic>();
            // The list axis comes from the container's layout group; with neither group, both
            // flags stay false and dragging moves freely on both axes.
            _horizontalList = _placeholder.parent.HasComponent<HorizontalLayoutGroup>();
            _verticalList = _placeholder.parent.HasComponent<VerticalLayoutGroup>();

            // Move item into the container, drawn above the other items
            _parentList.Container.transform.AddChildNormalized(transform, true);
            transform.localEulerAngles = Vector3.zero;
            transform.SetAsLastSibling();
            // The item stays invisible until Update's second frame restores this opacity.
            _startOpacity = _canvasGroup.alpha;
            _canvasGroup.alpha = 0f;

            // On controller, do not drag on update (done by input manager)
            if (AppInfos.useControllerInput) {
                _dragOnUpdate = false;
            }
        }

        /// <summary>
        /// Only the placeholder is reordered; once layout shifts it, Update sees the gap and eases
        /// the item across.
        /// </summary>
        public override void MoveTo(int newIndex)
        {
            // Moving is handled in update method
            _placeholder.SetSiblingIndex(newIndex);
        }

        /// <summary>
        /// The placeholder is a sibling of the item, not its child, so it has to be destroyed
        /// separately; unparenting it first frees its layout slot at once, since Destroy only takes
        /// effect at the end of the frame.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // Removes placeholder from scene
            _placeholder.SetParent(null);
            Destroy(_placeholder.gameObject);
        }

        void Update()
        {
            // Frame sequence: the first Update only arms the second, which shows the item and
            // snaps its position and size to the placeholder; easing begins on the third frame.
            if(_firstFrame)
            {
                _firstFrame = false;
                _secondFrame = true;
                return;
            }

            if(_secondFrame)
            {
                // Show item
                _canvasGroup.alpha = _startOpacity;

                // Teleport to placeholder
                _transform.position = _placeholder.position;
                SetScale(1f);

                _secondFrame = false;
                return;
            }

            // Smoth location follow of placeholder
            if(IsFarEnoughFromPlaceholder())
            {
                _moving = true;
            }
            // Exponential easing factor: at 60 fps alpha is 0.2, so each frame closes 20% of the
            // remaining gap.
            float alpha = 12f * Time.deltaTime;

            // Smooth scale follow of placeholder
            if(IsScaleFarEnoughFromPlaceholderScale())
            {
                SetScale(alpha);
            }
            
            // Placeholder movement is automatically handled by the layout element
            if(!Dragging && _moving)
            {
                // Lerp position of item
                if(IsFarEnoughFromPlaceholder())
                {
                    _transform.position = _placeholder.position * alpha + _transform.position * (1f - alpha);
                }
                // Teleport at end of movement
                else
                {
                    // Once within 0.01 units the item snaps and stops, since a fractional blend
                    // never reaches zero exactly.
                    _transform.position = _placeholder.position;
                    _moving = false;
                }
            }

            // Drag process
            if(Dragging && _dragOnUpdate)
            {
                // No pointer data is passed here, so eventData is null inside HandleDragOnUpdate.
                HandleDragOnUpdate();
            }
            OnUpdate();
        }

        /// <summary>
        /// alpha is a blend weight, where 1 snaps and smaller values ease. In the non-fixed branch
        /// alpha is ignored: for a vertical list the placeholder's minimum height is set to the
        /// item's height and the item takes the placeholder's width, and a horizontal list does the
        /// same with the axes swapped.
        /// </summary>
        private void SetScale(float alpha)
        {
            if(_fixedSize)
            {
                _transform.sizeDelta = _placeholder.sizeDelta * alpha + _transform.sizeDelta * (1f - alpha);
                _transform.ForceRebuildLayout();
            }
            else
            {
                if(_verticalList)
                {
                    _placeholderLayoutElem.minHeight = _transform.sizeDelta.y;
                    _transform.sizeDelta = new Vector2(_placeholder.sizeDelta.x, _transform.sizeDelta.y);
                    _transform.ForceRebuildLayout();
                }
                else if(_horizontalList)
                {
                    _placeholderLayoutElem.minWidth = _transform.sizeDelta.x;
                    _transform.sizeDelta = new Vector2(_transform.sizeDelta.x, _placeholder.sizeDelta.y);
                    _transform.ForceRebuildLayout();
                }
            }
        }

        private bool IsScaleFarEnoughFromPlaceholderScale()
        {
            // Per-axis tolerance of 0.001 in sizeDelta units.
            return Mathf.Abs(_transform.sizeDelta.x - _placeholder.sizeDelta.x) > 0.001f || Mathf.Abs(_transform.sizeDelta.y - _placeholder.sizeDelta.y) > 0.001f;
        }

        private bool IsFarEnoughFromPlaceholder()
        {
            // Comparing sqrMagnitude to 0.0001 avoids a square root and equals a distance of 0.01.
            return (_transform.position - _placeholder.position).sqrMagnitude > 0.0001f;
        }

        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// This acts on every instance in _instances, not only this item: during a drag, items stop
        /// blocking raycasts and placeholders start, so the hover raycast lands on placeholders
        /// instead of the floating items.
        /// </summary>
        private void SetDragging(bool dragging)
        {
            Dragging = dragging;
            _dragFirstFrame = dragging;

            foreach(UIObservableListItem<T> instance in _instances)
            {
                UIDragDropObservableListItem<T> drag = instance as UIDragDropObservableListItem<T>;
                if(drag != null)
                {
                    drag._canvasGroup.blocksRaycasts = !dragging;
                    drag._placeholder.gameObject.SetBlocksRaycasts(dragging);
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if(!CanDragAndDrop())
                return;

            // Cleared so that a drag that never hovers a matching list leaves the item's index
            // unchanged on release and it just eases back.
            _targetList = null;

            Vector3 curPos = CanvasCoords.ConvertPos(eventData.position);

            // The offset is measured in the same space later used to place the item: canvas
            // coordinates, or the world camera's projection of the screen point.
            if(!_useScreenSpaceCamera)
            {
                _dragOffset = curPos - _transform.position;
            }
            else
            {
                _dragOffset = WorldCamera.ScreenToWorldPoint(eventData.position) - _transform.position;
            }

            _transform.SetAsLastSibling();
            SetDragging(true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // With _dragOnUpdate, motion comes from Update, so pointer events are ignored here to
            // avoid moving the item twice.
            if(Dragging && !_dragOnUpdate)
                HandleDragOnUpdate(eventData);
        }

        public void HandleDragOnUpdate(PointerEventData eventData = null)
        {
            if(!CanDragAndDrop())
                return;

            // The first call after a drag starts only clears the flag and moves nothing.
            if(_dragFirstFrame)
            {
                _dragFirstFrame = false;
                return;
            }

            Vector3 controlPos = InputManager.ControlPos;
            // Controller mode reads the raycast hit from eventData; the Update path never reaches
            // this with null data, because Init turns _dragOnUpdate off in that mode.
            if(AppInfos.useControllerInput)
            {
                controlPos = eventData.pointerCurrentRaycast.worldPosition;
            }
            
            Vector2 curPos = CanvasCoords.ConvertPos(controlPos);
            // Computed only in screen-space-camera mode; otherwise it is zero and unused.
            Vector3 worldCurPos = _useScreenSpaceCamera ? WorldCamera.ScreenToWorldPoint(controlPos) : Vector3.zero;

            Vector3 newPos;

            // If uses controller input, follows directly control pos
            if(AppInfos.useControllerInput)
            {
                newPos = controlPos;
            }
            else if(!_useScreenSpaceCamera)
            {
                newPos = curPos - _dragOffset;  // Follow mouse position
            }
            else
            {
                newPos = worldCurPos - (Vector3)_dragOffset;
            }
           
            // The cross axis is locked to the placeholder so the item slides only along the list:
            // in a horizontal list it keeps the placeholder's y.
            if(_horizontalList)
            {
                newPos.y = _placeholder.position.y;
            }
            else if(_verticalList)
            {
                newPos.x = _placeholder.position.x;
            }

            newPos.z = _placeholder.position.z;     // Keep locked since we are in UI space

            _transform.position = newPos;

            GameObject hover = null;
            List<RaycastResult> selObj = new List<RaycastResult>();

            // For mouse input, a fresh PointerEventData at the control position drives the
            // raycast, replacing any data passed in.
            if(!AppInfos.useControllerInput)
            {
                eventData = new PointerEventData(EventSystem.current){ position = controlPos};
            }

            EventSystem.current.RaycastAll(eventData, selObj);
            if(selObj.Count > 0)
            {
                // A hit counts only if its parent holds a UIList that is this container or shares
                // its non-null TypeID and yields a UIObservableList<T>; the first such hit in
                // raycast order wins.
                foreach(RaycastResult res in selObj)
                {
                    if(res.gameObject.transform.parent != null)
                    {
                        UIList uiList = res.gameObject.transform.parent.GetComponent<UIList>();
                        if(uiList != null)
                        {
                            // Container found, add to target list regarding the type
                            if(uiList == _parentList.Container || (uiList.TypeID != null && uiList.TypeID == _parentList.Container.TypeID))
                            {
                                UIObservableList<T> list = uiList.GetList<T>();
                                if(list != null)
                                {
                                    _targetList = list;
                                    hover = res.gameObject;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Only hovering another placeholder moves ours, by re-parenting it into that
                // placeholder's container at its sibling index. After the move the hovered
                // placeholder shifts by one but may still be under the pointer, and _lastSwitched
                // stops the pair from swapping again on every frame.
                if(hover != null && hover != _placeholder && hover.name.Contains(PLACEHOLDER_NAME))
                {
                    if(hover != _lastSwitched)
                    {
                        _placeholder.transform.SetParent(hover.transform.parent);
                        _placeholder.SetSiblingIndex(hover.transform.GetSiblingIndex());
                        _lastSwitched = hover;
                    }
                }
                else
                {
                    // Hovering nothing that matches, or our own placeholder, re-arms switching, so
                    // the same placeholder can be taken again later.
                    _lastSwitched = null;
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            StopDrag();
        }

        // Put it public for programmatic releasing (used for input managing)
        public void StopDrag()
        {
            if(!Dragging)
                return;

            // Dragging is cleared before the CanDragAndDrop check, so a drag that became locked
            // still ends, just without committing a move.
            SetDragging(false);

            if(!CanDragAndDrop())
                return;

            // Ensure placeholder is at item's end
            int siblingIndex = _placeholder.GetSiblingIndex();
            if(_targetList == _parentList)
            {
                _parentList.Move(Index, siblingIndex);
            }
            else if(_targetList != null)
            {
                MoveToOtherList(_targetList, siblingIndex);
            }

            // Ittem will follow placeholder to it, with smooth follow
            _moving = true;
        }

        protected virtual bool CanDragAndDrop()
        {
            // A list holding one item cannot drag it, which also keeps the last item from being
            // moved out to another list; subclasses can add conditions.
            return _parentList.Count > 1 && !_isDragAndDropLocked;
        }

        protected virtual void MoveToOtherList(UIObservableList<T> targetList, int newIndex)
        {
            // The item is removed using its index in the old list before it is inserted into the
            // new one, and its transform is then re-parented into the new container.
            _parentList.RemoveAt(Index);
            targetList.Insert(newIndex, Item);      // Will rename new item with _targetList since newIndex
            _parentList = _targetList;
            _parentList.Container.transform.AddChildNormalized(transform, true);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // While Dragging is true the click is swallowed; the flag is then cleared either way.
            if(!Dragging)
                base.OnPointerClick(eventData);
                
            Dragging = false;
        }
    }
}
