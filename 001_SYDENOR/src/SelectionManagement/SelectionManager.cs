/*
 * Keeps the list of selected ISelectable objects and their Selected flags in step, and raises
 * OnObjectSelectionChanged for each object whose flag changed. ObjectClicked either toggles one
 * object (when multiselection is allowed and ShortcutManager.CommandPressed is true) or replaces
 * the whole selection with the clicked object through UnselectAll. Every change ends in
 * OnSelectionChanged, which marks an object through SetAsSingleSelected only while exactly one
 * object is selected. While Active is false, all three public mutators return without doing
 * anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.SelectionManagement
{
    public class SelectionManager
    {
        public List<ISelectable> Selection { get; private set; }
        public bool MultiSelection { get; private set; }

        public event ObjectSelectionEvent OnObjectSelectionChanged = delegate { };

        public bool Active { get; set; }
        public bool AllowMultiselection { get; private set; }

        /// <summary>
        /// Object last given SetAsSingleSelected(true); null whenever the selection count is not
        /// one. OnSelectionChanged compares it by reference, so the old object's flag is cleared
        /// before the new one's is set.
        /// </summary>
        private ISelectable _singleSelected;

        public SelectionManager(bool allowMultiselection)
        {
            Active = true;
            Selection = new List<ISelectable>();
            AllowMultiselection = allowMultiselection;
        }

        public void ObjectClicked(ISelectable clickedObject)
        {
            if (!Active)
            {
                return;
            }
            
            // With the shortcut held, a click toggles only that object: a selected one is removed
            // and an unselected one is added, and the rest of the selection is left as it is.
            if (AllowMultiselection && ShortcutManager.CommandPressed)
            {
                SetObjectSelected(clickedObject, !clickedObject.Selected);
            }
            else if (!clickedObject.Selected)
            {
                // Clicking an already selected object without the shortcut does nothing. Otherwise
                // the selection is replaced, so UnselectAll raises events for the old objects
                // before the clicked object's event.
                UnselectAll();
                Selection.Add(clickedObject);
                clickedObject.Selected = true;
                OnObjectSelectionChanged(clickedObject);
                OnSelectionChanged();
            }
        }

        public void SetObjectSelected(ISelectable obj, bool selectionState)
        {
            if (!Active)
            {
                return;
            }
            
            if (obj.Selected != selectionState)
            {
                if (!obj.Selected)
                {
                    Selection.Add(obj);
                }
                else
                {
                    Selection.Remove(obj);
                }
    
                obj.Selected = selectionState;
                OnObjectSelectionChanged(obj);
                OnSelectionChanged();
            }
        }

        public void UnselectAll()
        {
            if (!Active)
            {
                return;
            }
            
            if (Selection.Count > 0)
            {
                // The copy is taken and Selection cleared before any flag is reset, so
                // OnObjectSelectionChanged handlers already see an empty Selection. All flags are
                // cleared before the first event fires.
                var list = new List<ISelectable>(Selection);
                Selection.Clear();
                foreach (var obj in list)
                {
                    obj.Selected = false;
                }
                foreach (var obj in list)
                {
                    OnObjectSelectionChanged(obj);
                }
                
                OnSelectionChanged();
            }
        }

        private void OnSelectionChanged()
        {
            // Example: going from {A} to {A,B} clears A's single flag; going back to {A} sets it
            // again.
            var single = Selection.Count == 1 ? Selection[0] : null;
            if (single != _singleSelected)
            {
                if (_singleSelected != null)
                {
                    _singleSelected.SetAsSingleSelected(false);
                }

                _singleSelected = single;
                if (_singleSelected != null)
                {
                    _singleSelected.SetAsSingleSelected(true);
                }
            }
        }
    }
}
