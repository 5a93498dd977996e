/*
 * A dialog with a text field that closes on OK only once ValidateInputFunction accepts the text;
 * the function returns null for valid input or a message to show. When the dialog ends, the text
 * is checked again to set Passed, which goes to CallbackOnExit along with the dialog result.
 */
using SYDENOR.Localization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UICheckInputPopup : UIDialog
    {
        [Header("UICheckInputPopup")]

        [SerializeField]
        private TMP_InputField _inputField;
        [SerializeField]
        private TMP_Text _failText;

        public Func<string, string> ValidateInputFunction { get; set; }

        public Action<EDialogResult, bool> CallbackOnExit { get; set; }

        public bool Passed { get; private set; } = false;

        private void Start()
        {
  

            _failText.gameObject.SetActive(false);
            _failText.text = string.Empty;


            _inputField.Select();

        }

        protected override void ClosePopup(EDialogResult result)
        {
            if (result == EDialogResult.OK)
            {
                // With no function set, the result is null, so OK closes at once.
                string failed = ValidateInputFunction?.Invoke(_inputField.text);
                if (failed == null)
                    base.ClosePopup(result);
                else
                {
                    // The popup stays open and shows the returned message.
                    _failText.text = failed;
                    _failText.gameObject.Reactivate();
                }
            }
            else
            {
                base.ClosePopup(result);
            }
        }


        protected override void ExecuteEndCallback(EDialogResult result)
        {
            // Recomputed for any result, including cancel, so a callback should check the result
            // as well as Passed.
            Passed = ValidateInputFunction?.Invoke(_inputField.text) == null;

            CallbackOnExit?.Invoke(result, Passed);

        }
    }
}
