// Stand-in for TextMeshPro (Unity package): TMP_InputField, an editable text field.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// An editable text. A change of text raises onValueChanged; selecting the field focuses it
    /// and raises onSelect; leaving it raises onEndEdit; submitting raises onSubmit. Typed
    /// characters go through onValidateInput, or else the content type's rule.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>
        /// Only some of TextMeshPro's content types are here, with its numbers. Autocorrected,
        /// Alphanumeric, Name, EmailAddress and Custom are left out.
        /// </summary>
        public enum ContentType
        {
            Standard = 0,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Password = 7,
            Pin = 8
        }

        /// <summary>
        /// MultiLineSubmit, which is 1 in TextMeshPro, is left out.
        /// </summary>
        public enum LineType
        {
            SingleLine = 0,
            MultiLineNewline = 2
        }

        /// <summary>
        /// Gives the character to add at charIndex, or '\0' to refuse it.
        /// </summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;
        private int _characterLimit;
        private int _caretPosition;
        private int _selectionAnchorPosition;
        private int _selectionFocusPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public SelectionEvent onSelect { get; set; } = new SelectionEvent();

        public OnValidateInput onValidateInput { get; set; }

        /// <summary>
        /// Setting this changes nothing else here. In TextMeshPro it also sets the line type and
        /// the character validation.
        /// </summary>
        public ContentType contentType { get; set; } = ContentType.Standard;

        public LineType lineType { get; set; } = LineType.SingleLine;

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public RectTransform textViewport { get; set; }

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public bool customCaretColor { get; set; }

        public bool readOnly { get; set; }

        /// <summary>
        /// True between ActivateInputField and DeactivateInputField.
        /// </summary>
        public bool isFocused { get; private set; }

        /// <summary>
        /// Longest text allowed; 0 for no limit. A lower limit cuts the text.
        /// </summary>
        public int characterLimit
        {
            get => _characterLimit;
            set
            {
                _characterLimit = Mathf.Max(0, value);
                if (_characterLimit > 0 && _text.Length > _characterLimit)
                {
                    text = _text.Substring(0, _characterLimit);
                }
            }
        }

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public int caretPosition
        {
            get => _caretPosition;
            set
            {
                _caretPosition = ClampPosition(value);
                _selectionAnchorPosition = _caretPosition;
                _selectionFocusPosition = _caretPosition;
            }
        }

        public int selectionAnchorPosition
        {
            get => _selectionAnchorPosition;
            set => _selectionAnchorPosition = ClampPosition(value);
        }

        public int selectionFocusPosition
        {
            get => _selectionFocusPosition;
            set
            {
                _selectionFocusPosition = ClampPosition(value);
                _caretPosition = _selectionFocusPosition;
            }
        }

        /// <summary>
        /// Focuses the field for typing.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            // The field is focused at once here. TextMeshPro only asks for focus and focuses the
            // field on its next update.
            isFocused = true;
        }

        /// <summary>
        /// Ends editing: raises onEndEdit when the field was focused.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            if (clearSelection)
            {
                _selectionAnchorPosition = _caretPosition;
                _selectionFocusPosition = _caretPosition;
            }
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(_text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        /// <summary>
        /// Submits the text and ends editing.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onSubmit.Invoke(_text);
            DeactivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (_characterLimit > 0 && value.Length > _characterLimit)
            {
                value = value.Substring(0, _characterLimit);
            }
            if (value == _text)
            {
                return;
            }
            _text = value;
            _caretPosition = ClampPosition(_caretPosition);
            _selectionAnchorPosition = ClampPosition(_selectionAnchorPosition);
            _selectionFocusPosition = ClampPosition(_selectionFocusPosition);
            UpdateLabel();
            if (sendCallback)
            {
                onValueChanged.Invoke(_text);
            }
        }

        /// <summary>
        /// Shows the text, hidden behind stars for passwords, and the placeholder while empty.
        /// </summary>
        private void UpdateLabel()
        {
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', _text.Length) : _text;
            }
            if (placeholder != null)
            {
                placeholder.enabled = string.IsNullOrEmpty(_text);
            }
        }

        private int ClampPosition(int position)
        {
            return Mathf.Clamp(position, 0, _text.Length);
        }
    }
}
