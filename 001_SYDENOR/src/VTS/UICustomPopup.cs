/*
 * Popup that sets its title and body text and closes when the validation button is clicked. The
 * stored action runs only after the close animation ends, not at the click itself.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UICustomPopup : UIPopup
    {
        #region Private Fields
        [SerializeField]
        private TMP_Text _content = null;
        [SerializeField]
        private TMP_Text _title = null;
        [SerializeField]
        private Button _validationButton = null;

        private Action _onValidation;       
        #endregion


        #region Public Methods
        public void Init(string title, string content, Action validateAction)
        {
            _content.text = content;
            _title.text = title;
            _onValidation = validateAction;

            _validationButton.onClick.AddListener(Close);
            
            Init();
        }
        #endregion


        #region Private Methods
        // Animation end callback
        protected override void OnCloseAnimationEnd() {
            base.OnCloseAnimationEnd();

            // Removing the listeners here keeps a later Init from stacking a second Close handler
            // on the button.
            _validationButton.onClick.RemoveAllListeners();
            _onValidation();
        }
        #endregion
    }
}
