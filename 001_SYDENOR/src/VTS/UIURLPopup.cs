/*
 * A dialog with an input field and a paste button. OK stays disabled until the field is non-empty,
 * and SetOkCancel passes the entered text to its callback only when the dialog ends confirmed.
 */
using System;
using SYDENOR.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIURLPopup : UIDialog
    {
        [Header("UICheckInputPopup")]

        [SerializeField]
        private TMP_InputField _inputField;
        [SerializeField]
        private Button _pastButton;

        private void Start()
        {
            _pastButton.AddListener(Past);
            if (AppInfos.useControllerInput)
                _inputField.Select();
            _inputField.onValueChanged.AddListener(s =>
            {
                ValidateButton.interactable = !string.IsNullOrEmpty(s);
            });
            // Starts disabled; only a later edit or paste enables it.
            ValidateButton.interactable = false;
        }

        private void Past()
        {
            // Replaces the whole field with the clipboard text.
            _inputField.text = GUIUtility.systemCopyBuffer;

        }

        public UIDialog SetOkCancel(Action<string> callbackifOK)
        {
            return SetOkCancel(null, null, b =>
            {
                // The text is read when the dialog ends, not when the callback is set.
                if (b) callbackifOK(_inputField.text);
            });
        }

        void Update()
        {
        }
    }
}
