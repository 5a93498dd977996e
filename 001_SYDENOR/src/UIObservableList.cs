/*
 * Backs every element of an IObservableList<T> with a UI widget and supplies the abstract widget
 * class. UIObservableList<T> keeps Widgets in the same order as the widgets under its UIList
 * container. Insert builds a widget from a Resources prefab or a constructor delegate, places it
 * at the matching sibling index, renumbers all widgets and raises events; RemoveAt, Move and Clear
 * keep that order and raise their own events. Min and Max decide whether per-item remove buttons
 * show and whether an add button exists, and CountChange re-checks this after every insert,
 * removal, clear or SetMinMax. Selection is held in static sets shared by all widgets of the same
 * T. Init must be called before items are added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace SYDENOR {

    /// <summary>
    /// Subclasses render the value in OnItemChanged and may override the selection, deletion and
    /// pointer hooks; Index is set by the parent list's UpdateIndexes.
    /// </summary>
    public abstract class UIObservableListItem<T> : UIAbstractObservableListItem, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

        [SerializeField]
        protected Button _defaultRemoveButton;

        [SerializeField]
        protected Button _movePreviousButton;

        [SerializeField]
        protected Button _moveNextButton;

        protected UIObservableList<T> _parentList;

        public UIObservableList<T> ParentList => _parentList;

        protected T _item;

        public T Item {
            get {
                return _item;
            }
            set {
                // The first assignment runs OnItemChanged even when the value equals default(T);
                // later ones run it only when object.Equals reports a change.
                if (!object.Equals(_item, value) || !_itemInitialized) {
                    _itemInitialized = true;
                    _item = value;
                    OnItemChanged();
                }
            }
        }

        private bool _itemInitialized;

        protected abstract void OnItemChanged();

        /// <summary>
        /// Registers in the static set that DeselectOthers and DeselectAll walk. The select-state
        /// objects end in the unselected look, with the two select-only objects briefly switched on
        /// before being hidden.
        /// </summary>
        private void Awake() {
            _instances.Add(this);

            if (_inactiveOnSelect != null) {
                _inactiveOnSelect.SetActive(true);
            }
            if (_activeOnSelect != null) {
                _activeOnSelect.SetActive(true);
                _activeOnSelect.SetActive(false);
            }
            if (_activeOnSingleSelect != null) {
                _activeOnSingleSelect.SetActive(true);
                _activeOnSingleSelect.SetActive(false);
            }
        }

        protected void OnDestroy() {
            // While quitting, the static sets are left as they are and no deselection hooks run.
            if (_applicationQuitting) {
                return;
            }

            _instances.Remove(this);
            // Deselecting removes this item from the selected set, so a single remaining selected
            // item gets its single-select visual back.
            Deselect();
            OnItemDestroyed();
        }

        protected virtual void OnItemDestroyed() {
        }

        /// <summary>
        /// Insert calls this before adding the widget to Widgets, so the list's Count does not yet
        /// include it here. Because an internal add button sits at sibling index Count, inserting
        /// at the end still places the widget before that button.
        /// </summary>
        public virtual void Init(UIObservableList<T> parentList, int index) {
            this._parentList = parentList;
            _parentList.Container.transform.AddChildNormalized(transform, true);
            transform.localEulerAngles = Vector3.zero;
            transform.SetSiblingIndex(index);

            if (_defaultRemoveButton != null) {
                _defaultRemoveButton.AddListener(Remove);
                _defaultRemoveButton.gameObject.SetLocalizedTooltip("Delete");
            }
            if (this._movePreviousButton != null) {
                _movePreviousButton.AddListener(MovePrevious);
            }
            if (_moveNextButton != null) {
                _moveNextButton.AddListener(MoveNext);
            }
        }

        public void Highlight(Sprite spriteOverride) {
            // The overlay is sized to this item, starts hidden, and is tweened to 0.7 opacity; the
            // tween's callback destroys it.
            GameObject highlight = Prefabs.Instantiate("UIObservableListItemHighlight24");
            transform.Fit(highlight);
            if(spriteOverride != null) {
                highlight.GetComponent<Image>().sprite = spriteOverride;
            }

            highlight.SetVisible(false, 0f);
            Tweener.Begin(highlight, 0.25f, false).Loop(false, true).Opacity(0.7f).SetCallback(
                () => GameObject.Destroy(highlight));
        }

        public void SelectFirstInputFieldFound() {
            TMP_InputField inputField = gameObject.GetComponentInChildren<TMP_InputField>(false);
            if (inputField != null) {
                inputField.Select();
            }
        }

        /// <summary>
        /// Deselects first, then removes by Index through the parent list, which destroys this
        /// widget and renumbers the others.
        /// </summary>
        public virtual void Remove() {
            if (Selected) {
                Deselect();
            }

            _parentList.RemoveAt(Index);
        }

        /// <summary>
        /// After every renumbering the move buttons and the navigation links to the new neighbours
        /// are refreshed.
        /// </summary>
        protected override void OnIndexChanged() {
            base.OnIndexChanged();
            UpdateMoveButtonState();
            UpdateNavigationPath();
        }

        public virtual void MoveTo(int newIndex) {
            this.transform.SetSiblingIndex(newIndex);
        }

        protected void MovePrevious() {
            // Bounds are checked here, so the first item cannot move up and the last cannot move
            // down.
            if (Index > 0) {
                _parentList.Move(Index, Index - 1);
            }
        }

        protected void MoveNext() {
            if (Index < _parentList.Count - 1) {
                _parentList.Move(Index, Index + 1);
            }
        }

        /// <summary>
        /// The list calls this on every widget after each change in count, since Min, Max and
        /// neighbour positions may now differ.
        /// </summary>
        public void ListCountChanged() {
            UpdateMoveButtonState();
            UpdateRemoveButtonState();
            UpdateNavigationPath();
            OnListCountChanged();
        }

        /// <summary>
        /// Links keyboard navigation in a ring through SetNext: the previous item's last selectable
        /// leads to this item's first, and this item's last leads to the next item's first,
        /// wrapping at both ends. With 3 items, index 0 is entered from item 2, and index 2 leads
        /// on to item 0. With one item, its last selectable leads to its own first.
        /// </summary>
        public void UpdateNavigationPath() {
            if(_parentList.Count == 0) {
                return;
            }

            if(_firstNavigationObject != null) {
                int previousIndex = Index > 0 ? Index - 1 : _parentList.Count - 1;
                UIObservableListItem<T> previousItem = _parentList.Widgets[previousIndex];
                if(previousItem._lastNavigationObject != null) {
                    previousItem._lastNavigationObject.SetNext(_firstNavigationObject);
                }
            }

            if(_lastNavigationObject != null) {
                int nextIndex = Index < _parentList.Count - 1 ? Index + 1 : 0;
                UIObservableListItem<T> nextItem = _parentList.Widgets[nextIndex];
                if(nextItem._firstNavigationObject != null) {
                    _lastNavigationObject.SetNext(nextItem._firstNavigationObject);
                }
            }
        }

        protected virtual void OnListCountChanged() {
        }

        /// <summary>
        /// The button is hidden rather than disabled; with Min 1 and one item it disappears, and
        /// with Min 0 it stays visible.
        /// </summary>
        public virtual void UpdateRemoveButtonState() {
            if (_defaultRemoveButton != null) {
                _defaultRemoveButton.gameObject.SetActive(AllowDelete());
            }
        }

        /// <summary>
        /// With 3 items, index 0 has only "next" enabled and index 2 only "previous".
        /// </summary>
        public virtual void UpdateMoveButtonState() {
            if (_movePreviousButton != null) {
                _movePreviousButton.interactable = Index > 0;
            }
            if (_moveNextButton != null) {
                _moveNextButton.interactable = Index < _parentList.Count - 1;
            }
        }

        protected virtual bool AllowDelete() {
            return _parentList.Count > _parentList.Min;
        }

        /// <summary>
        /// Unparenting first takes the widget out of the container's children at once, because
        /// Object.Destroy only takes effect later in the frame.
        /// </summary>
        public virtual void Destroy() {
            transform.SetParent(null);
            UnityEngine.Object.Destroy(gameObject);
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            // On an unselected item, Shift with multi-selection selects a range and any other
            // click selects. On a selected item, Command deselects it under multi-selection and a
            // plain click keeps only this item selected. Without multi-selection, clicking a
            // selected item leaves selection unchanged.
            if (!Selected) {
                if (CanBeSelected() ) {
                    if (AllowMultiSelection && ShortcutManager.ShiftPressed) {
                        SelectRange();
                    }
                    else {
                        Select();
                    }
                }
            }
            else {
                if (AllowMultiSelection ) {
                    if (ShortcutManager.CommandPressed ) {
                        Deselect();
                    }
                    else {
                        DeselectOthers();
                    }
                }
            }

            // Two clicks on this item within 0.4 s count as a double click, whether or not the
            // selection changed.
            if(Time.time - _lastClickTime < 0.4f) {
                OnPointerDoubleClicked();
            }
            _lastClickTime = Time.time;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) {
            Hovered = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData) {
            Hovered = false;
        }

        protected virtual void OnPointerDoubleClicked() {
        }

        public virtual void OnHoveredChanged() {

        }

        protected virtual void OnSelect() {
        }

        protected virtual void OnDeselect() {
        }

        private bool _selected = false;

        /// <summary>
        /// Keeps the static set in step and shows the single-select visual only while exactly one
        /// item of this T is selected. The first selection shows it, a second selection hides it on
        /// the other item, and going back down to one shows it on the item that remains. At three
        /// or more selections nothing further changes.
        /// </summary>
        public bool Selected {
            get {
                return _selected;
            }
            private set {
                if (value != _selected) {
                    _selected = value;
                    if(_activeOnSelect != null) {
                        _activeOnSelect.SetActive(_selected);
                    }
                    if (_inactiveOnSelect != null) {
                        _inactiveOnSelect.SetActive(!_selected);
                    }

                    if (_selected) {
                        _selectedItems.Add(this);
                        if(_selectedItems.Count == 1) {
                            ShowSingleSelect();
                        }
                        else if(_selectedItems.Count == 2) {
                            foreach(var item in _selectedItems) {
                                if(item != this) {
                                    item.HideSingleSelect();
                                }
                            }
                        }
                        OnSelect();
                    }
                    else {
                        _selectedItems.Remove(this);
                        HideSingleSelect();
                        if(_selectedItems.Count == 1) {
                            _selectedItems.First().ShowSingleSelect();
                        }
                        OnDeselect();
                    }
                }
            }
        }

        [SerializeField]
        protected GameObject _inactiveOnSelect;

        [SerializeField]
        protected GameObject _activeOnSelect;

        [SerializeField]
        protected GameObject _activeOnSingleSelect;

        [SerializeField]
        protected Selectable _firstNavigationObject;

        [SerializeField]
        protected Selectable _lastNavigationObject;

        /// <summary>
        /// Static fields of a generic type exist once per closed type, so these sets span every
        /// list whose element type is T.
        /// </summary>
        protected static HashSet<UIObservableListItem<T>> _instances = new HashSet<UIObservableListItem<T>>();
        protected static HashSet<UIObservableListItem<T>> _selectedItems = new HashSet<UIObservableListItem<T>>(); //contains the selected Items for both - singleselect and multiselect

        public static bool AllowMultiSelection { get; set; } = false;

        /// <summary>
        /// When set, Select keeps the other selections whatever modifier keys are held.
        /// </summary>
        public static bool ForceAllowMultiSelection { get; set; } = false;

        protected bool _hovered = false;

        public virtual bool Hovered {
            get {
                return _hovered;
            }
            protected set {
                if(value != _hovered) {
                    _hovered = value;
                    OnHoveredChanged();
                }
            }
        }

        private float _lastClickTime;

        public override void SetSelected(bool value) {
            if (value) {
                Select();
            }
            else {
                Deselect();
            }
        }

        /// <summary>
        /// Other items are cleared unless multi-selection is allowed and Command is held, or
        /// ForceAllowMultiSelection is set. The clearing reaches every instance of this T, not only
        /// this list's widgets.
        /// </summary>
        public void Select() {
            if (!_selected) {
                if (!AllowMultiSelection || !ShortcutManager.CommandPressed) {
                    if ( !ForceAllowMultiSelection ) {
                        DeselectOthers();
                    }
                }
                Selected = true;
            }
        }

        /// <summary>
        /// Adds this item to the selection without touching other items, regardless of modifiers.
        /// </summary>
        public void MultiSelect() {
            Selected = true;
        }

        public void Deselect() {
            Selected = false;
        }

        /// <summary>
        /// Works on the container's visible widgets in hierarchy order, anchored at the first
        /// selected one found. Every widget between the anchor and this one is selected and every
        /// other visible widget is deselected. For example, with items 1 and 3 selected,
        /// Shift-clicking 5 selects 1 to 5. With no visible selection it falls back to Select.
        /// </summary>
        private void SelectRange() {
            List<UIObservableListItem<T>> visibleItems = new List<UIObservableListItem<T>>(_parentList.Container.GetComponentsInChildren<UIObservableListItem<T>>());
            visibleItems.RemoveAll(i => !i.IsItemVisible());

            int selectedIndex = visibleItems.IndexOf(visibleItems.Find(item => item.Selected));
            int currentIndex = visibleItems.IndexOf(this);
            if(selectedIndex == -1) {
                Select();
                return;
            }

            int startSelectIndex = Mathf.Min(selectedIndex, currentIndex);
            int endSelectIndex = Mathf.Max(selectedIndex, currentIndex);
            for(int i = 0; i < visibleItems.Count; i++) {
                visibleItems[i].Selected = i >= startSelectIndex && i <= endSelectIndex;
            }
        }

        /// <summary>
        /// Hidden items are deselected so they cannot stay in the selection unseen.
        /// </summary>
        public virtual void SetItemVisibility(bool visible) {
            gameObject.SetVisibleInLayout(visible, 0f);

            if (!visible) {
                Deselect();
            }
        }

        /// <summary>
        /// An item counts as hidden when it is inactive itself, or when its CanvasGroup is nearly
        /// transparent or lets raycasts through; parent activity is not checked.
        /// </summary>
        public bool IsItemVisible() {
            if (!gameObject.activeSelf) {
                return false;
            }

            CanvasGroup canvasGroup;
            if (gameObject.TryGetComponent(out canvasGroup)) {
                if (canvasGroup.alpha < 0.001f || !canvasGroup.blocksRaycasts) {
                    return false;
                }
            }

            return true;
        }

        private void DeselectOthers() {
            foreach (UIObservableListItem<T> item in _instances) {
                if (item != this) {
                    item.Deselect();
                }
            }
        }

        /// <summary>
        /// Static, and skips walking all instances when nothing is selected.
        /// </summary>
        public static void DeselectAll() {
            if(_selectedItems.Count > 0) {
                foreach (UIObservableListItem<T> item in _instances) {
                    item.Deselect();
                }
            }
        }

        protected virtual bool CanBeSelected() {
            return true;
        }

        /// <summary>
        /// Hovered items keep their selection when CheckDeselection runs.
        /// </summary>
        protected virtual bool CanBeDeselected() {
            return !Hovered;
        }

        /// <summary>
        /// The visual starts transparent with raycasts off, fades in after a 0.1 s delay, and
        /// blocks raycasts again only in the tween callback, so it cannot be clicked while fading.
        /// </summary>
        private void ShowSingleSelect() {
            if(_activeOnSingleSelect != null) {
                _activeOnSingleSelect.SetActive(true);

                CanvasGroup canvasGroup = _activeOnSingleSelect.GetOrAddComponent<CanvasGroup>();
                canvasGroup.blocksRaycasts = false;
                canvasGroup.alpha = 0f;

                Tweener.Begin(_activeOnSingleSelect, 0.22000001f, true).Visible().SetCallback(() =>
                {
                    canvasGroup.blocksRaycasts = true;
                }).SetDelay(0.1f);
            }
        }

        /// <summary>
        /// Only an object active in the hierarchy is faded out before being deactivated; otherwise
        /// it is deactivated immediately.
        /// </summary>
        private void HideSingleSelect() {
            if(_activeOnSingleSelect != null) {
                if (_activeOnSingleSelect.activeInHierarchy) {
                    _activeOnSingleSelect.GetOrAddComponent<CanvasGroup>().blocksRaycasts = false;
                    Tweener.Begin(_activeOnSingleSelect, 0.26400003f, false).Hidden().SetCallback(() =>
                        _activeOnSingleSelect.SetActive(false));
                }
                else {
                    _activeOnSingleSelect.SetActive(false);
                }
            }
        }

        public void DeselectIfNotMouseOver() {
            // Holding Command or Shift keeps the selection, so modifier clicks elsewhere do not
            // clear it.
            if ( Selected && CanBeDeselected() && !ShortcutManager.CommandPressed && !ShortcutManager.ShiftPressed ) {
                Deselect();
            }
        }
    }

    /// <summary>
    /// Widgets is the backing store, and values are always read through each widget's Item.
    /// </summary>
    public class UIObservableList<T> : UIBaseObservableList, IObservableList<T> {

        public List<UIObservableListItem<T>> Widgets { get; } = new List<UIObservableListItem<T>>();

        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event ClearedEvent<T> OnClear = (sender, old) => { };
        public event ItemInsertedEvent<T> OnItemInserted = (sender, index, item) => { };
        public event ItemRemovedEvent<T> OnItemRemoved = (sender, index, item) => { };
        public event ItemMovedEvent<T> OnItemMoved = (sender, index, newIndex, item) => { };
        public event ItemChangedEvent<T> OnItemChanged = (sender, index, old, current) => { };
        public event AddItemEvent OnAddItem = (sender, item) => { };
        public UIList Container { get; private set; }
        public UIItemConstructor UIConstructor { get; private set; }
        public string ItemPrefabName { get; private set; }
        public ButtonConstructor AddButtonConstructor { get; set; }
        public ItemConstructor Constructor { get; set; }
        public Button AddButton { get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }
        public override int Count => Widgets.Count;
        public bool IsReadOnly => false;
        public bool HighlightNewElements { get; set; } = true;
        public bool AutoSelectFirstInputFieldFoundInNewItem { get; set; } = true;
        public event Action OnAddButtonCreated = () => { };
        /// <summary>
        /// The add button counts as one child even when it lives outside the list.
        /// </summary>
        public int ChildCount => AddButton == null ? Count : Count + 1;

        /// <summary>
        /// True when the UIList supplies its own AddItemButton. That button is then never created
        /// or destroyed here, only switched between interactable and not.
        /// </summary>
        private bool _hasAddButtonOutsideList;

        public delegate void AddItemEvent(IObservableList<T> sender, UIObservableListItem<T> item);
        public delegate Button ButtonConstructor();
        public delegate void InitItemCallback(UIObservableListItem<T> item);
        public delegate T ItemConstructor();
        public delegate UIObservableListItem<T> UIItemConstructor(T item);

        /// <summary>
        /// With a prefab name, Insert loads and instantiates it from Resources for every new item.
        /// </summary>
        public void Init(UIList uiList, string itemPrefabName) {
            Init(uiList);
            this.ItemPrefabName = itemPrefabName ?? throw new System.ArgumentNullException("itemPrefabName");
        }

        public void Init(UIList uiList, UIItemConstructor uiItemConstructor) {
            Init(uiList);
            this.UIConstructor = uiItemConstructor ?? throw new System.ArgumentNullException("uiItemConstructor");
        }

        public void Init(UIList uiList) {
            this.Container = uiList ?? throw new System.ArgumentNullException("uiList");
            if(uiList.AddItemButton != null) {
                AddButton = uiList.AddItemButton;
                AddButton.AddListener(AddElement);
                _hasAddButtonOutsideList = true;
            }
        }

        public void Shuffle() {
            Widgets.Shuffle();
        }

        public void DisableItemCreation() {
            this.AddButtonConstructor = null;
            this.Constructor = null;
            DestroyAddButton();
        }

        /// <summary>
        /// A null itemConstructor makes the call do nothing. A null prefab name leaves no button
        /// constructor, which removes any internal add button.
        /// </summary>
        public void SetItemCreationInfo(string addItemPrefabName, ItemConstructor itemConstructor) {
            if (itemConstructor != null) {
                ButtonConstructor addButtonConstructor = null;
                if(addItemPrefabName != null) {
                    addButtonConstructor = () => GameObject.Instantiate(Resources.Load<GameObject>(addItemPrefabName)).GetComponent<Button>();
                }

                SetItemCreationInfo(addButtonConstructor, itemConstructor);
            }
        }

        public void SetItemCreationInfo(ButtonConstructor addButtonConstructor, ItemConstructor itemConstructor) {
            if (itemConstructor != null) {
                this.AddButtonConstructor = addButtonConstructor;
                this.Constructor = itemConstructor;

                if (!_hasAddButtonOutsideList) {
                    if (AddButtonConstructor == null) {
                        DestroyAddButton();
                    }
                    else {
                        // Max 0 means unlimited, so the button is created in that case regardless
                        // of Count.
                        if (Count < Max || Max == 0) {
                            CreateAddButton();
                        }
                    }
                }
            }
        }

        public void SetMinMax(int min, int max) {
            Min = min;
            //dont allow Max smaller then min expect if Max == 0 (infite max)
            Max = max < min && max != 0 ? min : max;

            CountChange();
        }

        /// <summary>
        /// Refreshes every widget, then matches the add button to Max. With Max 0 neither branch
        /// applies, so the button is left as it is; in that case only SetItemCreationInfo creates
        /// it.
        /// </summary>
        private void CountChange() {
            foreach (UIObservableListItem<T> item in Widgets) {
                item.ListCountChanged();
            }

            bool hasButton = IsAddButtonActive();

            if (hasButton && Count >= Max && Max > 0) {
                DestroyAddButton();
            }
            else if(!hasButton && Count < Max) {
                CreateAddButton();
            }
        }

        /// <summary>
        /// An outside button counts as active only while it is interactable, because it is never
        /// destroyed.
        /// </summary>
        private bool IsAddButtonActive() {
            if (!_hasAddButtonOutsideList) {
                return AddButton != null;
            }

            return AddButton != null && AddButton.interactable;
        }

        private void CreateAddButton() {
            if(_hasAddButtonOutsideList) {
                AddButton.interactable = true;
                return;
            }

            // Placed at sibling index Widgets.Count, directly after the last widget.
            if (AddButton == null && AddButtonConstructor != null) {
                AddButton = AddButtonConstructor();
                AddButton.AddListener(AddElement);
                this.Container.transform.AddChildNormalized(AddButton, true);
                AddButton.transform.SetSiblingIndex(Widgets.Count);
                OnAddButtonCreated();
            }
        }

        private void DestroyAddButton() {
            if(_hasAddButtonOutsideList) {
                AddButton.interactable = false;
                return;
            }

            if (AddButton != null) {
                GameObject.Destroy(AddButton.gameObject);
                AddButton = null;
            }
        }

        /// <summary>
        /// Constructor must be set; a null result cancels the addition. The value is appended, so
        /// the new widget is read back as the last entry of Widgets.
        /// </summary>
        public void AddElement() {
            var value = Constructor();

            if (value != null) {
                Add(value);
                Container.ScrollDown();

                var addedElement = Widgets.GetLast<UIObservableListItem<T>>();

                if (HighlightNewElements) {
                    addedElement.Highlight(Container.ItemHighlightOverride);
                }

                if (AutoSelectFirstInputFieldFoundInNewItem) {
                    addedElement.SelectFirstInputFieldFound();
                }

                OnAddItem(this, addedElement);
            }
        }

        public override void CheckDeselection() {
            foreach (UIObservableListItem<T> item in Widgets) {
                item.DeselectIfNotMouseOver();
            }
        }

        public override void TryAddItem() {
            // Max of 0 or less means no limit.
            if(Max <= 0 || Count < Max) {
                AddElement();
            }
        }

        private void UpdateIndexes() {
            for (int j = 0; j < Widgets.Count; j++) {
                Widgets[j].Index = j;
            }
        }

        public void Deselect() {
            foreach (UIObservableListItem<T> item in Widgets) {
                item.Deselect();
            }
        }

        /// <summary>
        /// The setter raises the list event even when the value is unchanged, while the widget's
        /// own OnItemChanged runs only on a real change.
        /// </summary>
        public T this[int index] {
            get => Widgets[index].Item;
            set {
                T old = Widgets[index].Item;
                Widgets[index].Item = value;
                OnItemChanged(this, index, old, value);
            }
        }

        public void Add(T item) {
            Insert(Widgets.Count, item);
        }

        /// <summary>
        /// Valid indexes run from 0 to Count. The steps are: Init (parent and sibling index),
        /// assign Item, insert into Widgets, renumber, raise OnItemInserted, then CountChange. When
        /// ItemPrefabName is set, UIConstructor is ignored.
        /// </summary>
        public void Insert(int index, T item) {
            if(string.IsNullOrEmpty(ItemPrefabName) && UIConstructor == null) {
                throw new Exception("You need to define an ItemPrefabName or an UIItemConstructor in the UIObservableList to create new UI items.");
            }

            UIObservableListItem<T> newItem = null;
            if (!string.IsNullOrEmpty(ItemPrefabName)) {
                // The prefab must carry a UIObservableListItem<T> component, or Init below fails
                // on null.
                newItem = GameObject.Instantiate(Resources.Load<GameObject>(ItemPrefabName)).GetComponent<UIObservableListItem<T>>();
            }
            else {
                newItem = UIConstructor(item);
            }

            newItem.Init(this, index);
            newItem.Item = item;
            Widgets.Insert(index, newItem);
            UpdateIndexes();

            OnItemInserted(this, index, item);
            CountChange();
        }

        public bool Remove(T item) {
            // Removes only the first widget whose Item matches by object.Equals.
            int index = IndexOf(item);
            if (index != -1) {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        public void RemoveAt(int index) {
            // The value is read before the widget is destroyed, so the event can carry it.
            T item = Widgets[index].Item;
            Widgets[index].Destroy();
            Widgets.RemoveAt(index);

            UpdateIndexes();

            OnItemRemoved(this, index, item);
            CountChange();
        }

        /// <summary>
        /// The widget updates its own sibling index before the list reorders, and the count is
        /// unchanged, so CountChange is not called. For example, Move(0, 2) on [a,b,c] gives
        /// [b,c,a].
        /// </summary>
        public void Move(int index, int newIndex) {
            if(index == newIndex) {
                return;
            }
            var item = Widgets[index];
            item.MoveTo(newIndex);
            Widgets.RemoveAt(index);
            Widgets.Insert(newIndex, item);
            UpdateIndexes();

            OnItemMoved(this, index, newIndex, item.Item);
        }

        public void Clear() {
            // Old values are collected before the widgets are destroyed so that OnClear receives
            // them.
            List<T> old = new List<T>(Widgets.ConvertAll((UIObservableListItem<T> guiItem) => {
                return guiItem.Item;
            }));
            foreach (var item in Widgets) {
                item.Destroy();
            }
            Widgets.Clear();

            OnClear(this, old);
            CountChange();
        }

        public bool Contains(T item) {
            foreach (var obj in Widgets) {
                if (object.Equals(obj.Item, item)) {
                    return true;
                }
            }
            return false;
        }

        public int IndexOf(T item) {
            for (int i = 0; i < Widgets.Count; i++) {
                if (object.Equals(Widgets[i].Item, item)) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Writes Count values starting at arrayIndex; an array that is too short throws from its
        /// indexer.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) {
            for (int i = 0; i < Widgets.Count; i++) {
                array[arrayIndex + i] = Widgets[i].Item;
            }
        }

        /// <summary>
        /// Enumerates a copied list of values, so changing the list during iteration does not
        /// affect the enumerator.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            return Widgets.ConvertAll<T>((UIObservableListItem<T> i) => i.Item).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return Widgets.ConvertAll<T>((UIObservableListItem<T> i) => i.Item).GetEnumerator();
        }

        /// <summary>
        /// Returns the live Widgets list, not a copy.
        /// </summary>
        public override IList GetWidgets() {
            return Widgets;
        }
    }

}
