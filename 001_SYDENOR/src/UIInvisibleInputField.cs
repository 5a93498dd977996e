/*
 * Makes a TMP input field look like plain text until it is focused. Set switches the target
 * graphic's alpha, an optional object and the text colours between an active and an idle look.
 * Update keeps that look in step with the field's focus. When the field's interactable flag
 * changes, the look is set from whether the pointer is over the field. Initialization is lazy so
 * Set can be called by other components before Awake.
 */
using UI = UnityEngine.UI;
using EventSystems = UnityEngine.EventSystems;
using TMPro;
using UE = UnityEngine;

namespace SYDENOR
{
    [UE.RequireComponent(typeof(TMP_InputField))]
    public class UIInvisibleInputField : UE.MonoBehaviour, EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler
    {
        [UE.SerializeField]
        private UE.GameObject _activeOnFocus;
        [UE.SerializeField] bool _setTextColor = true;
        [UE.SerializeField] UE.Color _activeTextColor = UE.Color.black;
        [UE.SerializeField] float _placeholderAlpha = 0.5f;
        private TMP_InputField _target;
        /// <summary>
        /// The look last applied by Set; Update compares it with the field's focus to avoid
        /// reapplying every frame.
        /// </summary>
        private bool _state = false;
        private UE.Color _defaultTargetGraphicColor;
        private UE.Color _defaultTextColor;
        /// <summary>
        /// Tracked from pointer enter and exit, but read only when the interactable flag changes.
        /// </summary>
        private bool _mouseOn;
        private bool _initialized = false;
        private bool _oldInteractable = true;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (_initialized)
                return;
            // The flag is set before Set runs, because Set calls Init again and would otherwise
            // recurse.
            _initialized = true;
            _target = GetComponent<TMP_InputField>();
            _defaultTargetGraphicColor = _target.targetGraphic.color;
            _defaultTextColor = _target.textComponent.color;
            Set(_state);
        }

        private void Update()
        {
            if (_target.interactable != _oldInteractable)
            {
                Set(_target.interactable && _mouseOn);
                _oldInteractable = _target.interactable;
            }

            // While the field is not interactable, focus changes are ignored and the look chosen
            // above stays.
            if (!_target.interactable)
                return;

            if (_state != _target.isFocused)
            {
                Set(_target.isFocused);
            }
        }

        public void OnPointerEnter(EventSystems.PointerEventData eventData)
        {
            _mouseOn = true;
        }

        public void OnPointerExit(EventSystems.PointerEventData eventData)
        {
            _mouseOn = false;
        }

        public void Set(bool active)
        {
            Init();
            var color = _target.targetGraphic.color;
            // The inactive alpha is the one the target graphic had when Init ran.
            color.a = active ? 1f : _defaultTargetGraphicColor.a;
            _target.targetGraphic.color = color;
            if (_activeOnFocus)
            {
                _activeOnFocus.SetActive(active);
            }
            if (_setTextColor)
            {
                SetGraphicColor(active, _target.textComponent);
                SetGraphicColor(active, _target.placeholder);
                _target.SetInputCaretColor(_activeTextColor);
                // Applied after the colour switch so the placeholder is always drawn at the
                // reduced alpha.
                _target.placeholder.color = _target.placeholder.color.Transparent(_placeholderAlpha);
            }
            _state = active;
        }

        private void SetGraphicColor(bool active, UI.Graphic graphic)
        {
            if (active)
            {
                graphic.color = _activeTextColor;
            }
            else
            {
                // In the idle state, a style component takes priority over the stored default text
                // colour.
                if (graphic.TryGetComponent(out UIStyle.UIGraphicStyle uiGraphic))
                {
                    uiGraphic.UpdateStyle();
                }
                else
                {
                    graphic.color = _defaultTextColor;
                }
            }
        }
    }
}
