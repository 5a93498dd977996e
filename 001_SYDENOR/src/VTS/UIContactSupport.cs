/*
 * Panel that sends a support request. Start wires the buttons and the form. Send validates the
 * form, then starts SendLogMail, which posts the subject, the body and optionally recent log lines
 * to the support endpoint and shows a result dialog. UpdateMessage drives the status text from
 * _sending and _error, and the form's OnAllowSend shows or hides the send panel.
 */
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Mail;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIContactSupport : MonoBehaviour
    {
        /// <summary>
        /// Upper bound on the log lines passed to LogUtils.GetLogs when logs are attached.
        /// </summary>
        const int MAX_LOG_LINES = 1000;

        [SerializeField]
        protected UIAbstractSupportForm _supportForm = default;
        [SerializeField]
        protected GameObject _sendPanel = default;
        [SerializeField]
        protected Toggle _attachLogsToggle = default;
        [SerializeField]
        protected Button _seeLogButton = default;
        [SerializeField]
        protected Button _sendButton = default;
        [SerializeField]
        protected TMP_Text _message = default;

        private Color _messageDefaultColor = Color.cyan;
        private string _error = string.Empty;
        private bool _sending = default;

        public UIAbstractSupportForm SupportForm => _supportForm;

        public bool AttachLogs
        {
            get { return _attachLogsToggle.isOn; }
            set { _attachLogsToggle.isOn = value; }
        }

        public event Action OnSent = () => { };

        protected virtual void Start()
        {
            _seeLogButton.AddListener(OpenMainLogFile);
            _sendButton.AddListener(Send);

            // Stores the label's designed color so the sending message can use it again after an
            // error has turned the label red.
            _messageDefaultColor = _message.color;

            // Logs are attached by default each time the panel starts.
            AttachLogs = true;

            _supportForm.OnAllowSend += OnAllowSend;
            _supportForm.Init();

            UpdateMessage();
        }

        private void OnAllowSend(bool value)
        {
            _sendPanel.SetVisible(value, 0.65f);
        }

        private void UpdateMessage()
        {
            // Sending takes priority over an error message; when neither applies, the label is
            // cleared.
            if (_sending)
            {
                _message.color = _messageDefaultColor;
                _message.Localize("SendLogMenu_SendingMessage");
            }
            else if (!string.IsNullOrEmpty(_error))
            {
                _message.color = Color.red;
                _message.Localize(_error);
            }
            else
                _message.text = string.Empty;
        }

        private void OpenMainLogFile()
        {
            Process.Start(VTSPaths.LogFile);
        }

        private void Send()
        {
            // Resets any earlier error before validating, so a send that passes the check shows no
            // leftover error text.
            _error = null;

            if (_supportForm.Check())
            {
                StartCoroutine(SendLogMail());
                // The button and inputs are disabled right after the coroutine starts, so further
                // clicks cannot start a second send while one is running.
                _sendButton.SetInteractable(false);
                _supportForm.DeactivateInputs();
            }
            else
            {
                _error = "ContactSupport_FormError";
                UpdateMessage();
            }
        }

        private IEnumerator SendLogMail()
        {
            _sending = true;
            UpdateMessage();

            string endPoint = VTSEngineWebApi.Support;
            VTSWebRequest request = VTSWebRequest.GetWebRequest(endPoint, null);
            request.TimeoutInSeconds = 12f;
            request.UseSFToken();
            request.AddPostData("subject", _supportForm.GetMessageSubject());
            request.AddPostData("body", _supportForm.GetMessageBody());

            if (AttachLogs)
            {
                yield return new WaitForEndOfFrame();
                request.AddPostData("log_file", LogUtils.GetLogs(MAX_LOG_LINES));
            }

            yield return request.Run();

            if (request.HasError == false)
            {
                // On success the dialog is shown with the account login as its argument.
                UIDialog.Show("SendLogMenu_SendSuccess_Message",
                    AccountManager.Instance.Login);
            }
            else
            {
                UIDialog.Show("SendLogMenu_SendFail_Message");
                Utils.LogError(_error);
                Utils.LogError(request.ErrorLabel);
            }

            // Runs after both outcomes: listeners are notified, the form's inputs are unlocked and
            // the status text is reset.
            OnSent();
            _supportForm.AllowInputs();
            _sending = false;
            UpdateMessage();
        }
    }
}
