/*
 * A status widget for a web connection. It shows a loading object, a red error with its icon, or a
 * warning or information line in its own colour. Warnings and information take localization keys
 * and link the details button to a dialog for the same key with "_details" added, while errors
 * show their message text as given. ShowInformation also hides its text after a delay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class WebConnexionObject : MonoBehaviour
    {
        private const float ROTATION = 15f;
        private const float DURATION = 0.05f;

        [SerializeField]
        private Color _styleError = Color.red;
        [SerializeField]
        private Color _styleWarning = Color.gray;
        [SerializeField]
        private Color _styleOK = Color.green;
        [SerializeField]
        private Color _backgroundColor = Color.black;

        [SerializeField]
        private GameObject _loadingObject;

        [SerializeField]
        private GameObject _textContainer;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private TMP_Text _label;

        [SerializeField]
        private Button _details;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            // The icon keeps the error colour; only ShowError makes it visible, and SetInformation
            // hides it.
            _icon.color = _styleError;
            _backgroundImage.color = _backgroundColor;
        }

        public void ShowNothing()
        {
            _canvasGroup.alpha = 1;
            _loadingObject.SetActive(false);
            _textContainer.SetActive(false);
        }

        public void SetConnecting(bool isConnecting)
        {
            _canvasGroup.alpha = 1;
            // Turning the loader off leaves the text area as it was; turning it on hides the text.
            _loadingObject.SetActive(isConnecting);
            if (isConnecting)
            {
                _textContainer.SetActive(false);
            }
        }

        public void ShowError(string errorMessage)
        {
            _canvasGroup.alpha = 1;
            _loadingObject.SetActive(false);
            _textContainer.SetActive(true);
            _icon.SetActive(true);
            _label.color = _styleError;
            // The error text is used as given, while warnings and information go through Localize.
            _label.text = errorMessage;
        }

        public void ShowWarning(string key)
        {
            _canvasGroup.alpha = 1;
            SetInformation(key, _styleWarning);
        }

        public void ShowInformation(string key)
        {
            _canvasGroup.alpha = 1;
            SetInformation(key, _styleOK);
            // After a one-second delay, a one-second Tweener hides the text container.
            Tweener.Begin(_textContainer, 1f).Hidden().SetDelay(1f);
        }

        public void SetInformation(string key, Color color)
        {
            _loadingObject.SetActive(false);
            _icon.SetActive(false);
            _textContainer.SetActive(true);
            _label.color = color;
            // An empty key clears the label but leaves the details button as it was set last.
            if (!string.IsNullOrEmpty(key))
            {
                _label.Localize(key);
                // Always true, because the suffix makes the string non-empty. Each call replaces
                // the listener of the details button.
                if (!string.IsNullOrEmpty(key + "_details"))
                {
                    _details.interactable = true;
                    _details.onClick.RemoveAllListeners();
                    _details.AddListener(() =>
                    {
                        // The lambda captures key, so the button opens the details for the key
                        // given in this call.
                        ShowDetails(key + "_details");
                    });
                }
            }
            else
            {
                _label.text = string.Empty;
            }
        }

        public void ShowDetails(string message)
        {
            // The message is passed to UIDialog.Show as given; from the details button it is the
            // "_details" key.
            UIDialog.Show(message);
        }
    }
}
