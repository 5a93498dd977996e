/*
 * Form field on a TMP input field that serves text, password, integer and decimal values. It sets
 * the content type and limits by value type, can show a live length counter, and answers with the
 * trimmed text converted by type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Text : UIFormValuePlayer
    {
        [SerializeField] private TMP_InputField _inputField = null;
        [SerializeField] private TMP_Text _lengthLabel = null;
        [SerializeField] private UIGraphicStyle _lengthLabelStyle = null;

        /// <summary>
        /// True when the length counter is enabled; Update then shows the counter only while the
        /// field has focus.
        /// </summary>
        private bool _showLength = false;

        public TMP_InputField InputField => _inputField;

        public override Selectable Selectable => _inputField;

        public override void OnInit(object defaultValue)
        {
            _inputField.SupportWebMobile();

            if (AppInfos.useControllerInput)
            {
                _inputField.gameObject.GetOrAddComponent<XRInputField>();
            }

            if (Model.IsTextValue())
            {
                // A MaxLength of 0 means the 4000 cap, and larger values are cut to it, e.g. 10000
                // gives 4000 while 200 stays 200.
                _inputField.characterLimit = Model.MaxLength.Value == 0 ? 4000 : Mathf.Min(Model.MaxLength.Value, 4000);
                _lengthLabel.gameObject.SetActive(Model.ShowMaxLength.Value);

                if (Model.ShowMaxLength.Value)
                {
                    _showLength = true;
                    _inputField.AddListener(UpdateLengthDisplay);
                }
            }
            else
            {
                _lengthLabel.gameObject.SetActive(false);
            }

            // Single-line fields submit through the form's Next button when no controller is used;
            // multi-line fields get no submit button.
            if (!AppInfos.useControllerInput && Model.Type.Value != EFormValueType.MultiLineText)
            {
                _inputField.SetSubmitButton(_form.NextButton);
            }

            // Text defaults must be strings; the Integer and Decimal cases below replace this with
            // an int or float check.
            bool hasValue = defaultValue is string;

            switch (Model.Type.Value)
            {
                case EFormValueType.Password:
                    _inputField.contentType = TMP_InputField.ContentType.Password;
                    break;

                case EFormValueType.Integer:
                    // Integer input replaces any earlier limit with 9 characters.
                    _inputField.characterLimit = 9;
                    _inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    _inputField.ValidateInteger(9);
                    hasValue = defaultValue is int;
                    break;

                case EFormValueType.Decimal:
                    _inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    _inputField.ValidateFloat(9);
                    hasValue = defaultValue is float;
                    break;
            }

            if (hasValue && defaultValue != null)
            {
                _inputField.text = defaultValue.ToString();
            }

            // Called once so the counter is correct before the first edit.
            UpdateLengthDisplay();
            _inputField.AddListener(UpdateValidateButton);
        }

        public override bool IsValid()
        {
            // Text made only of whitespace counts as empty.
            return !string.IsNullOrEmpty(_inputField.text.Trim());
        }

        public override object GetSingleValue()
        {
            // Integer and Decimal text is converted with TryConvertToInt32 or TryConvertToFloat;
            // other types return the trimmed string.
            string value = _inputField.text.Trim();
            switch (Model.Type.Value)
            {
                case EFormValueType.Integer:
                    return value.TryConvertToInt32(0);
                case EFormValueType.Decimal:
                    return value.TryConvertToFloat(0);
                default:
                    return value;
            }
        }

        void Update()
        {
            if (_showLength)
            {
                _lengthLabel.gameObject.SetActive(_inputField.isFocused);
            }
        }

        private void UpdateLengthDisplay()
        {
            _lengthLabel.text = _inputField.text.Length.ToString() + " / " + _inputField.characterLimit.ToString();

            float ratio = (float)_inputField.text.Length / (float)_inputField.characterLimit;
            // The counter switches to the error style at 90% of the limit, e.g. 3600 of 4000
            // characters.
            _lengthLabelStyle.SetStyleKey(ratio < 0.9f ? "player_content" : "error");
        }

        public void SetText(string text)
        {
            _inputField.text = text;
        }
    }
}
