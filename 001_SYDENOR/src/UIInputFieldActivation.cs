/*
 * Switches a TMP input field between a read-only look and an editing look. When an edit button is
 * assigned, pressing it enters edit mode and selects the field, and ending the edit leaves edit
 * mode. Set applies either state. It notifies onEdit, lets raycasts reach the field only while
 * editing, raises the target graphic's alpha and enables the optional background. It also swaps
 * the text colours. Original colours are captured in Awake so leaving edit mode can restore them.
 */
using TMPro;
using UE = UnityEngine;
using UI = UnityEngine.UI;

namespace SYDENOR
{
    public class UIInputFieldActivation : UE.MonoBehaviour
    {
        [UnityEngine.SerializeField] bool _setTextColor = true;
        [UnityEngine.SerializeField] UE.Color _activeTextColor = UE.Color.black;
        [UnityEngine.SerializeField] float _placeholderAlpha = 0.5f;
        [UE.SerializeField]
        private TMP_InputField _target;

        [UE.SerializeField]
        private UI.Button _editButton;

        [UE.SerializeField]
        private UI.Image _background;

        [UE.SerializeField]
        private bool _hideBackground;

        private UE.Color _defaultTargetGraphicColor;
        private UE.Color _defaultTextColor;

        public System.Action<bool> onEdit;

        private void Awake()
        {
            if (_editButton != null)
            {
                _editButton.AddListener(OnStartEdit);

                // The end-edit listener is registered only together with the edit button, so
                // without a button nothing leaves edit mode except an explicit Set(false).
                _target.onEndEdit.AddListener(OnEndEdit);
            }

            // Captured before the first Set, which changes these colours, so the defaults are the
            // ones set up in the scene.
            _defaultTargetGraphicColor = _target.targetGraphic.color;
            _defaultTextColor = _target.textComponent.color;
            Set(false);
        }

        public void OnStartEdit()
        {
            Set(true);
            _target.Select();
        }

        private void OnEndEdit(string value)
        {
            Set(false);
        }

        public void Set(bool active)
        {
            onEdit?.Invoke(active);
            // While not editing, the CanvasGroup blocks raycasts from the field, so clicks cannot
            // start editing except through OnStartEdit.
            _target.GetOrAddComponent<UE.CanvasGroup>().blocksRaycasts = active;
            var color = _target.targetGraphic.color;
            // Full opacity only while editing and when the background is not hidden; otherwise the
            // alpha captured in Awake is used.
            color.a = active && !_hideBackground ? 1f : _defaultTargetGraphicColor.a;
            _target.targetGraphic.color = color;
            if (_background)
            {
                _background.enabled = active;
            }
            if (_setTextColor)
            {
                SetGraphicColor(active, _target.textComponent);
                SetGraphicColor(active, _target.placeholder);
                _target.SetInputCaretColor(_activeTextColor);
                // Runs after SetGraphicColor so the placeholder keeps its colour but gets the
                // reduced alpha in both states.
                _target.placeholder.color = _target.placeholder.color.Transparent(_placeholderAlpha);
            }
        }

        private void SetGraphicColor(bool active, UI.Graphic graphic)
        {
            if (active)
            {
                graphic.color = _activeTextColor;
            }
            else
            {
                // In the inactive state, a style component takes priority over the stored default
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
