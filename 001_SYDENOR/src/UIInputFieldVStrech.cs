/*
 * Lets a TMP input field grow upward while it is being edited, and then shrink back. Update
 * watches the field's focus. On gaining focus, StartEdition saves the line type, adds an optional
 * fading shadow and creates a hidden copy of the text component used only for measuring. It also
 * raises the object's canvas sorting. While focused, each text change resizes the field from the
 * copy's preferred height. Focus loss, a click outside the allowed rects, or a scroll calls
 * EndEdition. EndEdition restores the height and line type and removes everything StartEdition
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace SYDENOR
{
    [RequireComponent(typeof(RectTransform), typeof(TMP_InputField))]
    public class UIInputFieldVStrech : MonoBehaviour
    {
        public const int CANVAS_SORTING_ORDER = 30000;
        /// <summary>
        /// Optional callback listing rects that count as inside the field; clicking one of them
        /// after focus is lost does not end editing.
        /// </summary>
        public Func<IEnumerable<RectTransform>> GetAllowedRects { get; set; }
        public int SortingOffset { get; set; } = 0;
        public bool UseShadowOnExpand { get; set; } = true;
        public TMP_InputField.LineType LineType { get; set; } = TMP_InputField.LineType.MultiLineNewline;
        /// <summary>
        /// Starts with an empty handler so SetHeight can invoke it without a null check.
        /// </summary>
        public event Action OnHeightChanged = () => { };

        private RectTransform _rectTransform;
        private TMP_InputField _inputField;

        private float _padding;
        private float _minHeight;

        private bool _isFocused = false;
        private string _previousText = null;

        private TMP_Text _textCopy;

        private CanvasGroup _shadow;
        private float _targetShadowOpacity;

        private float _maxHeight;
        private TMP_InputField.LineType _inputFieldLineType;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The height at Awake becomes the collapsed height and the lower bound of every
            // resize.
            _minHeight = _rectTransform.rect.height;
            _inputField = GetComponent<TMP_InputField>();

            // The viewport's inset is taken as the padding, and the same amount is added to the
            // second component of the viewport mask's padding.
            _padding = -_inputField.textViewport.offsetMax.y;
            _inputField.textViewport.GetComponent<RectMask2D>().padding += new Vector4(0f, _padding, 0f, 0f);
        }

        private void Update()
        {
            if (_inputField.readOnly)
            {
                return;
            }

            DetectStateChange();
            UpdateStateWhenFocused();
        }

        private void DetectStateChange()
        {
            if (!_isFocused && _inputField.isFocused)
            {
                StartEdition();
            }
            else if (_isFocused && !_inputField.isFocused && ClickOutsideAllowedZones())
            {
                EndEdition();
            }
        }

        private bool ClickOutsideAllowedZones()
        {
            if (GetAllowedRects == null)
            {
                //If no GetAllowedRect method are provided, it's ok to end edition when input is lost.
                return true;
            }

            // Only the frame the button is released counts as a click; any other frame keeps the
            // field expanded.
            if (!InputManager.Instance.ButtonPressedUp())
            {
                return false;
            }

            var position = CanvasCoords.ControlPos;
            foreach (var allowedRect in GetAllowedRects.Invoke())
            {
                var rect = allowedRect;
                // Null entries in the list are skipped.
                if (rect != null)
                {
                    if (rect.GetWorldRect().Contains(position))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void UpdateStateWhenFocused()
        {
            if (_isFocused)
            {
                //detect when the text changed/ get all events
                if (_inputField.text != _previousText)
                {
                    _previousText = _inputField.text;
                    UpdateHeightDuringEdition();
                }

                //fade shadow
                if (_shadow != null)
                {
                    // Each frame moves the shadow alpha toward its target by deltaTime / 0.2 of
                    // the gap.
                    _shadow.alpha = Mathf.Lerp(_shadow.alpha, _targetShadowOpacity, Time.deltaTime / 0.2f);
                }

                //detect when the view is scrolled during edition.
                if (ShortcutManager.HasScroll)
                {
                    // Clearing the selection drops the field's focus before the expanded state is
                    // removed.
                    EventSystem.current.SetSelectedGameObject(null);
                    EndEdition();
                }
            }
        }

        private void StartEdition()
        {
            _isFocused = true;
            // Resetting the cached text makes the first focused frame always run a height update.
            _previousText = null;

            _inputFieldLineType = _inputField.lineType;
            _inputField.lineType = LineType;

            if (UseShadowOnExpand)
            {
                Image roundInputShadow;
                // A sprite-less Image gets a squared shadow, and anything else gets the rounded
                // input shadow sprite.
                if (_inputField.targetGraphic is Image image && image.sprite == null)
                {
                    roundInputShadow = UIUtils.ApplyShadow(_rectTransform, EShadowType.Squared);
                }
                else
                {
                    roundInputShadow = UIUtils.ApplyShadow(_rectTransform, UIUtils.RoundInputShadowSprite24, -32.5f, 1f, 1f, 0f);
                }
                _shadow = roundInputShadow.GetOrAddComponent<CanvasGroup>();
                _shadow.alpha = 0f;
            }

            // The copy is a measuring tool. Its mask hides its graphic, the layout ignores it, a
            // ContentSizeFitter sizes it to its preferred height, and it does not receive
            // raycasts.
            _textCopy = Instantiate(_inputField.textComponent.gameObject).GetOrAddComponent<TMP_Text>();
            _textCopy.transform.DestroyAllChildren();
            _textCopy.name = "_VStrech";
            transform.AddChildNormalized(_textCopy);
            _textCopy.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            _textCopy.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            _textCopy.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            _textCopy.rectTransform.anchorMin = _textCopy.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            _textCopy.raycastTarget = false;
            _textCopy.rectTransform.ForceUpdateRectTransforms();

            ApplyCanvasSorting();
        }

        public void ApplyCanvasSorting()
        {
            gameObject.SetCanvasSorting(CANVAS_SORTING_ORDER + SortingOffset);
            var transform = base.transform;
            // The expanded height is capped at 720 or at the object's world y converted to local
            // units minus 8, whichever is smaller. Example: y 400 at scale 1 gives 392.
            _maxHeight = Mathf.Min(720f, transform.position.y / transform.lossyScale.y - 8f);
        }

        private void UpdateHeightDuringEdition()
        {
            _textCopy.text = _inputField.text;
            // The copy gets the real text's width and a fixed height of 720, so its preferred
            // height reflects wrapping at the field's actual width.
            _textCopy.rectTransform.sizeDelta = new Vector2(_inputField.textComponent.rectTransform.rect.width, 720f);
            _textCopy.rectTransform.ForceUpdateRectTransforms();
            var offset = _inputField.textViewport.GetComponent<RectMask2D>().padding;
            // Example: mask padding 10 and 0, preferred height 60 and padding 10 give 10 + 0 + 60
            // + 18 = 88. That value is then clamped between the collapsed height and _maxHeight.
            var newHeight = Mathf.Clamp(offset.y + offset.w + _textCopy.preferredHeight + _padding * 1.8f, _minHeight, _maxHeight);
            SetHeight(newHeight);

            // Remember if we grow the inputField
            var hasGrown = newHeight > _minHeight + 0.2f;
            // The shadow fades in only when the field is taller than its collapsed height by more
            // than 0.2.
            _targetShadowOpacity = hasGrown ? 1f : 0f;
        }

        public void EndEdition()
        {
            _isFocused = false;
            SetHeight(_minHeight);
            _previousText = null;

            _inputField.lineType = _inputFieldLineType;

            if (_shadow != null)
            {
                Destroy(_shadow.gameObject);
                _shadow = null;
            }
            Destroy(_textCopy.gameObject);
            _textCopy = null;
            // GraphicRaycaster requires a Canvas on the same object, so it must be removed before
            // the Canvas can be.
            this.DestroyComponentImmediate<GraphicRaycaster>();
            this.DestroyComponentImmediate<Canvas>();
            gameObject.Reactivate();
        }

        private void SetHeight(float height)
        {
            var oldHeight = _rectTransform.sizeDelta.y;
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            // Listeners fire only when the size actually changes.
            if (oldHeight != height)
            {
                OnHeightChanged();
            }
        }

        /// <summary>
        /// Places another object above the expanded field's sorting order; the default offset of 1
        /// puts it one level higher.
        /// </summary>
        public static void SetCanvasSortingAbove(GameObject go, int offset = 1)
        {
            go.SetCanvasSorting(CANVAS_SORTING_ORDER + offset);
        }
    }
}
