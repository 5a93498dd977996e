/*
 * Popup that shows a given message text in a label, then runs the base popup initialization.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR
{
    public class UIMessage : UIPopup
    {
        [SerializeField] TMP_Text _messageLabel;
        
        public void Init(string message)
        {
            _messageLabel.text = message;
            Init();
        }
    }
}
