/*
 * Builds the account popup, which shows the player's first name, last name and login, a sign-out
 * button and an optional change-password button. Create instantiates the prefab and calls Init,
 * which runs OnInit. OnInit fills the fields and wires the buttons only when the account manager
 * reports a valid player login. Signing out asks for confirmation, then resets the account,
 * switches to the first page and closes the popup.
 */
using System;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Page;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerAccountMenu : UIPopup
    {
        #region Fields

        [SerializeField]
        private TMP_InputField _firstNameInputField = null;
        [SerializeField]
        private TMP_InputField _lastNameInputField = null;
        [SerializeField]
        private TMP_InputField _loginInputField = null;
        [SerializeField]
        private Button _actionButton = null;
        [SerializeField]
        private TMP_Text _actionLabel = null;
        [SerializeField]
        private Button _changePasswordButton = null;

        private AccountManager _accountManager;

        #endregion Fields

        public static UIPlayerAccountMenu Create()
        {
            UIPlayerAccountMenu uiPlayerAccountMenu = Prefabs.Instantiate<UIPlayerAccountMenu>();
            uiPlayerAccountMenu.Init();

            return uiPlayerAccountMenu;
        }

        protected override void OnInit()
        {
            _accountManager = AccountManager.Instance;

            // Without a valid player login the fields stay empty and the action label keeps its
            // prefab text. Neither button gets a listener, and the change-password visibility
            // check is skipped.
            if (!_accountManager.LoginIsValidForPlayer())
                return;

            _firstNameInputField.text = _accountManager.FirstName;
            _lastNameInputField.text = _accountManager.LastName;
            _loginInputField.text = _accountManager.Login;
            SetTextToActionButton("AccountMenu_SignOut");

            _actionButton.AddListener(() =>
            {
                UIDialog.Show("AccountMenu_SignOutConfirmation")
                    .SetConfirmation((yes) => {
                        if(yes)
                        {
                            // The button is disabled before the reset so it cannot be pressed
                            // again while the popup closes; a declined confirmation re-enables it.
                            _actionButton.SetInteractable(false);
                            PlayerProjectManager.Instance.ResetAccount();
                            UIPageContainer.Instance.SwitchToThePage<UIPlayerFirstPage>();
                            Close();
                        }
                        else
                        {
                            _actionButton.SetInteractable(true);
                        }
                });
            });

            _changePasswordButton.AddListener(OpenChangePassword);

            // Hidden when the option is off or when CanChangePassword is false, as the code states.
            if (!VTSPlayer.Instance.AdditionalConfig.ChangePasswordIsEnabled.Value || !_accountManager.CanChangePassword)
            {
                _changePasswordButton.gameObject.SetActive(false);
            }
        }

        private void OpenChangePassword()
        {
            // The popup closes before the activation-code popup opens in ChangePassword mode.
            Close();
            SYDENOR.VTS.Login.UIActivationCodePopup.Create(null, SYDENOR.VTS.Login.EActivationMode.ChangePassword, null, null);
        }

        private void SetTextToActionButton(string key)
        {
            // The value fetched for the key is shown in upper case.
            _actionLabel.text = Loc.Get(key).ToUpper();
        }
    }
}
