/*
 * Copies a TMP text's content to the clipboard when the Button on this object is clicked, and can
 * show a dialog with the override key or 'CopiedToClipboard'.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    [RequireComponent(typeof(Button))]
    public class UICopyTextButton : MonoBehaviour
    {
        [SerializeField] private bool _showConfirmationMessage = true;
        [SerializeField] private TMP_Text _target;
        [SerializeField] private string _messageKeyOverride;

        public void Awake()
        {
            // With no target the button gets no listener, so clicks do nothing.
            if (_target != null)
            {
                GetComponent<Button>().AddListener(CopyText);
            }
        }

        private void CopyText()
        {
            Utils.CopyStringToClipboard(_target.text);
            if (_showConfirmationMessage)
            {
                UIDialog.Show(!string.IsNullOrEmpty(_messageKeyOverride)
                    ? _messageKeyOverride
                    : "CopiedToClipboard");
            }
        }
    }
}
