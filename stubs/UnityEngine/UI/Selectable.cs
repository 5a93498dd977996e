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

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>
    /// Base of the interactive controls: interactable state, selection, pointer state and the
    /// state transition of the target graphic.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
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
        private ColorBlock _colors = ColorBlock.defaultColorBlock;
        private bool _isPointerInside;
        private bool _isPointerDown;
        private bool _hasSelection;

        public Transition transition { get; set; } = Transition.ColorTint;

        public ColorBlock colors
        {
            get => _colors;
            set
            {
                _colors = value;
                OnSetProperty();
            }
        }

        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Setting it to false also drops the selection from this control.
        /// </summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                {
                    return;
                }
                _interactable = value;
                if (!_interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (_isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (_hasSelection)
                {
                    return SelectionState.Selected;
                }
                if (_isPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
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

        protected bool IsPressed()
        {
            return IsActive() && _isPointerDown;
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

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            _isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            _isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            _hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            _hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                _hasSelection = true;
            }
            _isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            _isPointerInside = false;
            _isPointerDown = false;
            _hasSelection = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>
        /// Tints the target graphic with the colour of the state, for colour tint transitions.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy || transition != Transition.ColorTint || targetGraphic == null)
            {
                return;
            }
            Color tintColor;
            switch (state)
            {
                case SelectionState.Highlighted:
                    tintColor = _colors.highlightedColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = _colors.pressedColor;
                    break;
                case SelectionState.Selected:
                    tintColor = _colors.selectedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = _colors.disabledColor;
                    break;
                default:
                    tintColor = _colors.normalColor;
                    break;
            }
            targetGraphic.CrossFadeColor(tintColor * _colors.colorMultiplier, instant ? 0f : _colors.fadeDuration, true, true);
        }
    }
}
