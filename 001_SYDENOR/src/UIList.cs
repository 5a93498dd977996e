/*
 * Hosts a bound list and passes input to it: releasing button 0 asks the list to drop selections,
 * and the new-element shortcut asks it to add an item. ScrollDown does not scroll straight away.
 * It resets a frame counter, Update advances the counter once per frame, and on the third Update
 * the enclosing ScrollRect's scrollbars are set. A list nested inside an item of another UIList
 * scrolls only when that item is the last one in the outer list. List must be assigned before
 * Count, SelectItem or the shortcut path is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {
    public class UIList : BoundBehaviour {

        [SerializeField]
        private bool _checkDeselection = true;

        [SerializeField]
        private Sprite _itemHighlightOverride;

        [SerializeField]
        private bool _autoScrollOnItemCreation = true;

        [SerializeField]
        private bool _addItemWithShortcut;

        [SerializeField]
        private Button _addItemButton;

        public Sprite ItemHighlightOverride { get => _itemHighlightOverride; }

        /// <summary>
        /// Starts at 3, which means idle. ScrollDown sets it to 0 and Update counts back up, so the
        /// scrollbars are set on the third Update after the call.
        /// </summary>
        private int _frameOffset = 3;

        private UIAbstractObservableListItem _itemContainer;
        private UIList _parentList;

        /// <summary>
        /// Resolved once. _parentList stays null unless this list sits inside an item that is
        /// itself under another UIList.
        /// </summary>
        private void Start() {
            _itemContainer = GetComponentInParent<UIAbstractObservableListItem>();
            if (_itemContainer != null) {
                _parentList = _itemContainer.GetComponentInParent<UIList>();
            }
        }

        public UIObservableList<T> GetList<T>() {
            // Returns null when List is unassigned or is not a UIObservableList of exactly this T.
            return List as UIObservableList<T>;
        }

        public Button AddItemButton { get => _addItemButton; }

        public bool AutoScrollOnItemCreation {
            get {
                return _autoScrollOnItemCreation;
            }
            set {
                _autoScrollOnItemCreation = value;
            }
        }

        public UIBaseObservableList List { get; set; }

        /// <summary>
        /// Reads List directly, so it throws while List is unassigned.
        /// </summary>
        public int Count { get => List.Count; }

        public string TypeID { get; private set; }

        public void AllowAddItemWithShortcut() {
            _addItemWithShortcut = true;
        }

        private void Update() {
            if (_frameOffset < 3) {
                _frameOffset++;
                // Runs only on the frame the counter reaches 3; later frames skip this block until
                // ScrollDown resets the counter.
                if (_frameOffset == 3) {
                    ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
                    if (scrollRect != null) {
                        if (scrollRect.vertical && scrollRect.verticalScrollbar != null) {
                            scrollRect.verticalScrollbar.value = 0;
                        }
                        if (scrollRect.horizontal && scrollRect.horizontalScrollbar != null) {
                            scrollRect.horizontalScrollbar.value = 1f;
                        }
                    }
                }
            }

            // Any release of button 0 lets the list deselect items that are not hovered.
            if (_checkDeselection && InputManager.Instance.ButtonPressedUp(0) && List != null) {
                List.CheckDeselection();
            }

            // Once the shortcut is allowed, List must be set, because it is not checked for null
            // here.
            if (_addItemWithShortcut && ShortcutManager.NewElementDown) {
                List.TryAddItem();
            }
        }

        public void ScrollDown() {
            if (_autoScrollOnItemCreation) {
                // For example, if the containing item has index 4 in a 5-item outer list, the
                // scroll is armed; at index 2 it is not.
                if (_itemContainer == null || _parentList == null || _itemContainer.Index == _parentList.List.Count - 1) {
                    _frameOffset = 0;
                }
            }
        }

        public void SetTypeId<T>() {
            // Only the simple type name is kept, so types with the same name in different
            // namespaces give the same ID.
            TypeID = typeof(T).Name;
        }

        public void SelectItem(int index) {
            IList items = List.GetWidgets();
            // Out-of-range indexes and widgets that are not list items are ignored silently.
            if (index >= 0 && index < items.Count) {
                UIAbstractObservableListItem item = items[index] as UIAbstractObservableListItem;
                if (item != null) {
                    item.SetSelected(true);
                }
            }
        }

    }
}
