/*
 * Popup that asks for a support code and runs a callback when the code matches one of a set of
 * generated daily codes. Init stores the callback, fills the accepted-code set and wires the
 * validate button, so it must be called before the user validates. A match invokes the callback
 * and closes the popup; a miss shows the error label.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.Menu
{
    public class UIConsoleAccessPopup : UIPopup
    {
        [SerializeField]
        TMP_InputField _supportCodeInput = null;
        [SerializeField]
        Button _validateButton = null;
        [SerializeField]
        private TMP_Text _errorCodeLabel = null;

        HashSet<string> _valideCodes = new HashSet<string>();

        System.Action _actionIfCorrectCode;

        private const string CODE_PREFIX = "AdvancedSupportVTS_";
        public const int NUMBER_OF_VALID_DAYS = 7;

        public void Init(System.Action actionIfCorrectCode)
        {
            _actionIfCorrectCode = actionIfCorrectCode;
            _supportCodeInput.Select();
            _validateButton.AddListener(ValidateCode);

            string todayCode = GetDailyCode();
            _valideCodes.Add(todayCode);
            // Starts at 1 because the first code is added above. With NUMBER_OF_VALID_DAYS at 7,
            // the set holds that code plus the codes for the next six dates.
            for (int i = 1; i < NUMBER_OF_VALID_DAYS; ++i)
            {
                System.DateTime date = System.DateTime.Now.AddDays(i);
                string code = Utils.GetDailyCode(CODE_PREFIX, Utils.GetFormattedDate(date));
                _valideCodes.Add(code);
            }

            if (Application.isEditor)
            {
                // Runs only in the editor, and prints only the first code.
                Debug.Log("Advanced code for the next " + NUMBER_OF_VALID_DAYS + " days: " + todayCode);
            }
        }

        private void ValidateCode()
        {
            string code = _supportCodeInput.text;
            // Empty input is ignored, and the error label is not shown.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            // The typed text is lower-cased before the lookup.
            if(_valideCodes.Contains(code.ToLower()))
            {
                _actionIfCorrectCode?.Invoke();
                Close();
            }
            else
            {
                _errorCodeLabel.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Uses the same generator and prefix as Init, with no formatted date passed.
        /// </summary>
        public static string GetDailyCode()
        {
            return Utils.GetDailyCode(CODE_PREFIX, null);
        }

        public static string GetDailyCode(System.DateTime date)
        {
            return Utils.GetDailyCode(CODE_PREFIX, Utils.GetFormattedDate(date));
        }
    }
}
