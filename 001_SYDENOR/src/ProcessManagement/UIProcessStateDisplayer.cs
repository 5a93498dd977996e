/*
 * A popup that mirrors a shared ProcessInfo on screen. Init reads its display flags once to choose
 * which parts are visible: the progress container, one of two spinners, the name and the cancel
 * button. Update then copies the message, sub-message and progress into the widgets every frame
 * and closes the popup once the process reports Finished. Cancelling does not stop any work
 * itself; it only sets Canceled on the same ProcessInfo for other code to read. Init must run
 * before the first Update, because Update dereferences _processInfo.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.ProcessManagement
{
    public class UIProcessStateDisplayer : UIPopup
    {
        [SerializeField] private TMP_Text _processName;
        [SerializeField] private Image _progressImage;
        [SerializeField] private TMP_Text _percentage;
        [SerializeField] private GameObject _spinner;
        [SerializeField] private GameObject _progressContainer;
        [SerializeField] private GameObject _replacementSpinner;
        [SerializeField] private TMP_Text _message;
        [SerializeField] private TMP_Text _subMessage;
        [SerializeField] private Button _cancelButton;

        private ProcessInfo _processInfo;
        private string _cancelMessage;

        public void Init(ProcessInfo processInfo)
        {
            _processInfo = processInfo;

            _progressContainer.SetActive(_processInfo.DisplayProgress);
            // The two spinners exclude each other: with DisplaySpinner true and DisplayProgress
            // false only _replacementSpinner shows, and with both true only _spinner inside the
            // progress area shows.
            _spinner.SetActive(_processInfo.DisplaySpinner && _processInfo.DisplayProgress);
            _replacementSpinner.SetActive(_processInfo.DisplaySpinner && !_processInfo.DisplayProgress);
            SetProcessName(_processInfo.Name);
            _processName.SetActive(!string.IsNullOrEmpty(_processInfo.Name));
            _cancelButton.SetActive(_processInfo.Cancellable);
            if (_cancelButton != null) { _cancelButton.AddListener(CancelProcess); }

            // The cancel text is looked up once here; for a process that cannot be cancelled it
            // stays empty, so a cancel would leave the message hidden.
            _cancelMessage = _processInfo.Cancellable ? Loc.Get("CancelInProgress") : string.Empty;

            // Calls the popup's own parameterless Init after the widgets are set up.
            Init();
        }

        public void SetProcessName(string text)
        {
            _processName.text = text;
        }

        private void Update()
        {
                                    // A cancel takes priority over any process message, and the
                                    // message is passed through TruncateWithSuffix with a limit of
                                    // 80.
                                    if (_message != null)
                        {
                            if (_processInfo.Canceled)
                            {
                                _message.text = _cancelMessage;
                            }
                            else if (!string.IsNullOrEmpty(_processInfo.Message))
                            {
                                _message.text = _processInfo.Message.TruncateWithSuffix(80);
                            }
                            else
                            {
                                _message.text = string.Empty;
                            }

                            // The text object is hidden whenever the chosen text is empty, so an
                            // empty line takes no room.
                            _message.gameObject.SetActive(!string.IsNullOrEmpty(_message.text));
                        }

                        if (_subMessage != null)
                        {
                            // After a cancel the sub-message is cleared, so only the cancel text
                            // remains.
                            if (_processInfo.Canceled)
                            {
                                _subMessage.text = string.Empty;
                            }
                            else if (!string.IsNullOrEmpty(_processInfo.SubMessage))
                            {
                                _subMessage.text = _processInfo.SubMessage.TruncateWithSuffix(80);
                            }
                            else
                            {
                                _subMessage.text = string.Empty;
                            }

                            _subMessage.gameObject.SetActive(!string.IsNullOrEmpty(_subMessage.text));
                        }

                        if (_processInfo.DisplayProgress)
                        {
                            if (_progressImage != null)
                            {
                                // Progress is used as a 0 to 1 fraction, which is the range
                                // fillAmount expects.
                                _progressImage.fillAmount = _processInfo.Progress;
                            }

                            if (_percentage != null)
                            {
                                // Example: a Progress of 0.456 gives 45.6, which the "0" format
                                // rounds to "46%".
                                var percent = _processInfo.Progress * 100;
                                _percentage.text = percent.ToString("0") + "%";
                            }
                        }

                        // Cancellable is read again each frame, so the button can appear or
                        // disappear while the popup is open.
                        _cancelButton.SetActive(_processInfo.Cancellable);

                        // Texts and progress are written first, so the last state is applied
                        // before the popup closes.
                        if (_processInfo.Finished)
                        {
                            Close();
                        }
        }

        private void CancelProcess()
        {
            // The button is disabled first so a second click cannot set the flag again.
            _cancelButton.interactable = false;
            _processInfo.Canceled = true;
        }
    }
}
