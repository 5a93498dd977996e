// Stand-in for the Unity engine: Selectable, the base of the interactive UI controls, and ColorBlock.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Colours a selectable tints its target graphic with in each state.
    /// </summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    /// <summary>
    /// Base of the interactive controls: interactable state and selection. No pointer hovers or
    /// presses here and nothing is drawn, so no state transition is played; subclasses may still
    /// override DoStateTransition.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        /// <summary>
        /// Same order as Unity's, which the project casts to its own enum.
        /// </summary>
        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4
        }

        private bool _interactable = true;

        public Transition transition { get; set; } = Transition.ColorTint;

        public ColorBlock colors { get; set; }

        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Setting it to false also drops the selection from this control.
        /// </summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                _interactable = value;
                if (!_interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>
        /// False when the control or a canvas group above it is not interactable. A group that
        /// ignores its parent groups stops the search.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            Transform current = transform;
            while (current != null)
            {
                foreach (var group in current.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                    if (group.enabled && group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
                current = current.parent;
            }
            return true;
        }

        /// <summary>
        /// No pointer is pressed here.
        /// </summary>
        protected bool IsPressed()
        {
            return false;
        }

        /// <summary>
        /// Makes this control the selected object of the current event system.
        /// </summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }
    }
}
