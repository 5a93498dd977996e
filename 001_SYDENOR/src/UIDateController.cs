/*
 * Edits a date through separate day, month and year fields and keeps it in step with a bound
 * string value. Keystrokes are filtered per field by numeric range. Any field change runs
 * ValidateDate, which shows an invalid or too-old warning and writes the result into _dateToBind.
 * Changes coming from the bound side go through SetNewDate, which refills the three fields and
 * validates again. ValueDataBind must be called before the fields change, because UpdateValue
 * writes to _dateToBind.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIDateController : BoundBehaviour
    {
        [SerializeField]
        private Color _invalidDate = Color.white;
        [SerializeField]
        private Color _oldDate = Color.white;

        [SerializeField]
        TMP_InputField _dayInputField;
        [SerializeField]
        TMP_InputField _monthInputField;
        [SerializeField]
        TMP_InputField _yearInputField;

        [SerializeField] 
        bool _checkError = true;

        [SerializeField] 
        GameObject _warningObject;
        
        [SerializeField] 
        TMP_Text _labelError;

        StringData _dateToBind;

        public bool HasValue
        {
            // True when at least one of the three fields has any text, even if the resulting date
            // is incomplete or invalid.
            get => !string.IsNullOrEmpty(_dayInputField.text) || !string.IsNullOrEmpty(_monthInputField.text) || !string.IsNullOrEmpty(_yearInputField.text);
        }

        // ADD LISTENERS ON INPUTFIELDS INTERCATION
        void Start()
        {
            // A character is accepted only if the field text with it inserted still parses as an
            // int in range. In the day field, typing 5 after 3 gives 35, which is above 31, so the
            // character is replaced by '\0' and dropped.
            _dayInputField.onValidateInput += (input, charIndex, addedChar) => ValidateInput(input, charIndex, addedChar, 0, 31, _dayInputField);
            _monthInputField.onValidateInput += (input, charIndex, addedChar) => ValidateInput(input, charIndex, addedChar, 0, 12, _monthInputField);
            _yearInputField.onValidateInput += (input, charIndex, addedChar) => ValidateInput(input, charIndex, addedChar, 0, 9999, _yearInputField);

            _dayInputField.AddListener(ValidateDate);
            _monthInputField.AddListener(ValidateDate);
            _yearInputField.AddListener(ValidateDate);
        }

        // CALLED BY CAMPAIGN PANEL
        public DateTime GetDate()
        {
            try
            {
                // The DateTime constructor throws for impossible values such as month 13 or 31
                // February, and the catch turns any such failure into DateTime.MinValue.
                return new DateTime(
                    _yearInputField.text.TryConvertToInt32(), // year
                    _monthInputField.text.TryConvertToInt32(), // month
                    _dayInputField.text.TryConvertToInt32() // day
                );
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public void ValueDataBind(StringData dateToBindParam)
        {
            // The local StringData is created once and linked to the caller's value through the
            // bind. It is then loaded right away, so the fields show the current value before any
            // change event.
            if(_dateToBind == null)
                _dateToBind = new StringData();

            ValueDataBind<string> bind = new ValueDataBind<string>(dateToBindParam, _dateToBind);
            AddBind(bind);

            _dateToBind.OnValueChanged += SetNewDate;
            SetNewDate(null, null, _dateToBind.Value);
        }

        // ON BIND CHANGED FROM CAMPAIGN PANEL
        public void SetNewDate(IObservableValue<string> sender, string oldValue, string newValue)
        {
            // A parseable string fills the fields zero-padded, for example 5 March 2024 gives 05,
            // 03 and 2024.
            if (DateTime.TryParse(newValue, out DateTime date)) // parse a DateTime string value
            {
               _dayInputField.text = date.Day.ToString("00");
               _monthInputField.text = date.Month.ToString("00");
               _yearInputField.text = date.Year.ToString("0000");
            }
            else
            {
                string[] dateString = newValue.Split('/');
                // An unparseable year/month/day string, such as a partly typed date saved earlier,
                // is split back into the fields as typed.
                if (dateString.Length == 3)
                {
                    // It may be less than 2 charcaters when user tap and removes characters
                    _dayInputField.text = dateString[2];
                    _monthInputField.text = dateString[1];
                    _yearInputField.text = dateString[0];
                }
                else
                {
                    // Any other value, including an empty one, falls back to tomorrow's date.
                    date = DateTime.Now.AddDays(1);

                    _dayInputField.text = date.Day.ToString("00");
                    _monthInputField.text = date.Month.ToString("00");
                    _yearInputField.text = date.Year.ToString("0000");
                }
            }

            ValidateDate();
        }

        // CHECK IF INPUT CAN BE INPUTED
        private char ValidateInput(string text, int charIndex, char charToValidate, int min, int max, TMP_InputField inputField)
        {
            if (int.TryParse(inputField.RemoveSelection(text).Insert(charIndex, charToValidate.ToString()), out int result) &&
                result <= max && result >= min)
            {
                return charToValidate;
            }
            
            return '\0';
        }

        // CHECK IF DATE IS REAL OR NOT
        private void ValidateDate()
        {
            DateTime myDate = new DateTime();
            // Built in year/month/day order, the same order that SetNewDate splits on.
            string dateStr = $"{_yearInputField.text}/{_monthInputField.text}/{_dayInputField.text}";

            // A missing part marks the date invalid but still stores the raw partial string, so
            // what was typed survives a round trip through the bind.
            if (string.IsNullOrEmpty(_dayInputField.text) || string.IsNullOrEmpty(_monthInputField.text) || string.IsNullOrEmpty(_yearInputField.text))
            {
                UpdateValue(true, false, dateStr);
                return;
            }

            if (DateTime.TryParse($"{dateStr}", out myDate)) // the date is valid, even if it s out of range (2016/21/53)
            {
                // Parsed dates have no time of day, so today's date becomes midnight, which is
                // earlier than DateTime.Now, and it is reported as too old.
                if (myDate < DateTime.Now)
                {
                    UpdateValue(false, true, myDate.ToString());
                    return;
                }
                
                UpdateValue(false, false, myDate.ToString());
            }
            else
            {
                UpdateValue(true, false, dateStr);
            }
        }

        // UPDATE TEXT IN DETAIL WITH THE ONE IN THE DATEFIELD
        private void UpdateValue(bool isNotValid, bool isTooOld, string date)
        {
            // Warnings only show when checking is on and both the label and the warning object are
            // assigned. The value below is stored either way.
            if(_checkError && _labelError != null && _warningObject != null) {
                if (isNotValid)
                {
                    _labelError.color = _invalidDate;
                    _labelError.Localize("ProjectPage_Build_InvalideDate");
                } 
                else if (isTooOld)
                {
                    _labelError.color = _oldDate;
                    _labelError.Localize("ProjectPage_Build_TooOldDate");
                } 

                _warningObject.SetActive(isNotValid | isTooOld);
            }
            
            if (gameObject.activeInHierarchy)
            {
                // SetNewDate is detached around the write so that, if setting Value raises
                // OnValueChanged, the stored string is not parsed back into the fields while the
                // user is typing.
                _dateToBind.OnValueChanged -= SetNewDate;
                _dateToBind.Value = date;
                _dateToBind.OnValueChanged += SetNewDate;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The null check covers objects destroyed before ValueDataBind ever created
            // _dateToBind.
            if(_dateToBind != null)
                _dateToBind.OnValueChanged -= SetNewDate;
        }
    }
}
