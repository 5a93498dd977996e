/*
 * The player's main menu, extended with three optional parts: update, connection and account tabs.
 * Create keeps a single shared instance, held in the base class's _menu field. Init runs the base
 * setup first and then wires each part only if its fields are assigned and its condition holds.
 * The update check runs asynchronously and reports back through UpdateChecked. The ask-code button
 * starts the GetCode coroutine, which requests a temporary code and shows it in a timer dialog. A
 * language change rebuilds the version label.
 */
using System;
using System.Collections;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM.PageHome;
using SYDENOR.VTS.Account;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.Menu
{
    public class UIPlayerMultiMenu : PL.Menu.UIPlayerMainMenu
    {
        [Header("Update")]
        [SerializeField]
        private Toggle _checkUpdateToggle;
        
        [SerializeField]
        private GameObject _uiUpdateMenu;

        [SerializeField]
        private TMP_Text _updateAvailableTMP;
        
        [SerializeField]
        private TMP_Text _versionUpdateLabel;
        
        [SerializeField]
        private Button _downloadNewVersion;
        
        [SerializeField]
        private TMP_Text _downloadNewVersionText;
        
        
        [Header("Connexion")]
        [SerializeField]
        private Button _connexionButton;
        [SerializeField]
        private GameObject _connexionContainer;

        [Header("My Account")]
        [SerializeField]
        private Toggle _myAccountToggle;

        [SerializeField]
        private GameObject _uiMyAccountMenu;
        [SerializeField]
        private Button _deleteAccountButton;
        [SerializeField]
        private Button _askCodeButton;
        [SerializeField]
        private Sprite _askCodeIcon;

        
        /// <summary>
        /// Any existing shared menu is destroyed before the new prefab instance replaces it, so at
        /// most one is kept in _menu.
        /// </summary>
        public static UIPlayerMultiMenu Create()
        {
            if (_menu != null)
            {
                Destroy(_menu.gameObject);
            }
            _menu = Prefabs.Instantiate<UIPlayerMultiMenu>();
            _menu.Init();
            return _menu as UIPlayerMultiMenu;
        }
        
        

        public override void Init()
        {
            // A null tab is skipped. If the condition is false, the tab is hidden; otherwise
            // SetTab links it to its target menu.
            void SetTabWithCond(Toggle tab, GameObject targetMenu, Func<bool> condition)
            {
                if (tab != null)
                {
                    if (!condition())
                    {
                        tab.gameObject.SetActive(false);
                    }
                    else
                    {
                        SetTab(tab, targetMenu);
                    }
                }
            }
            
            base.Init();
            // On mobile players, the update toggle is destroyed when the configuration turns
            // updates off.
            if (AppInfos.PlayerMobile && _checkUpdateToggle != null && !VTSPlayer.I.AdditionalConfig.ShowUpdates.Value)
            {
                Destroy(_checkUpdateToggle.gameObject);
            }


            if (_checkUpdateToggle != null)
            {
                // Only mobile players keep the update tab. On any other platform it is hidden.
                SetTabWithCond(_checkUpdateToggle,_uiUpdateMenu, () => AppInfos.PlayerMobile);
                if (VTSPlayer.I.AdditionalConfig.ShowUpdates.Value)
                {
                    // The result arrives later through UpdateChecked. No check runs when updates
                    // are turned off in the configuration.
                    UpdateManager.I.CheckUpdate(false, UpdateChecked);
                }

                DisplayVersion(_versionUpdateLabel, VTSInfos.ShortVersion);

                // The connection button and container are only set up inside this block, so they
                // need _checkUpdateToggle to be assigned.
                if (_connexionButton != null)
                {
                    _connexionButton.AddListener(OnConnexionClicked);
                }

                if (_connexionContainer != null)
                {
                    // The container is visible only in no-account mode, and only when the current
                    // page is not already the connection page.
                    _connexionContainer.SetActive(AccountManager.I.NoAccountMode && !IsAlreadyOnConnexionPage());
                }
            }



            if (_myAccountToggle != null)
            {
                // The account tab needs a signed-in mode and a current page other than the
                // connection page.
                SetTabWithCond(_myAccountToggle,_uiMyAccountMenu, () => !AccountManager.I.NoAccountMode && !IsAlreadyOnConnexionPage());
                
                if (_deleteAccountButton != null)
                {
                    // The delete button is visible only when the login is a valid email. Its
                    // listener is added either way.
                    _deleteAccountButton.SetActive(Utils.EmailIsValid(AccountManager.I.Login));
                    _deleteAccountButton.AddListener(DeleteMyAccount);
                }

                if (_askCodeButton != null)
                {
                    _askCodeButton.AddListener(() =>
                    {
                        // The coroutine runs on this menu, so it stops if the menu is destroyed.
                        StartCoroutine(GetCode());
                    });
                }
            }
        }

        private bool IsAlreadyOnConnexionPage()
        {
            // Returns false when no page container exists.
            return UIPageContainer.Exists && UIPageContainer.I.CurrentPage is UIPlayerConnexionPage;
        }

        void DisplayVersion(TMP_Text label, string version)
        {
            // The localized prefix and the version are joined with one space.
            label.text = Loc.Format("AboutMenu_Version") + " " + version;
        }
        
        private void UpdateChecked()
        {
            // With no status label, the download button is not set up either.
            if (_updateAvailableTMP == null)
            {
                return;
            }
            var update = UpdateManager.I;
            if (update.UpdateAvailable)
            {
                _updateAvailableTMP.Localize("Update_Popup_Title");
                if (_downloadNewVersion != null)
                {
                    _downloadNewVersion.gameObject.SetActive(true);
                    _downloadNewVersionText.text = Loc.Format("Update_Popup_Yes", update.VersionText);

                    // The link is read at click time, not when the update was checked.
                    _downloadNewVersion.AddListener(() =>
                    {
                        Application.OpenURL(UpdateManager.I.UpdateLink.Value);
                    });
                }
            }
            else
            {
                _updateAvailableTMP.Localize("Player_UpdatePopup_NoUpdate");
            }
        }


        private void OnConnexionClicked()
        {
            // Resets the account, moves to the first page and then destroys this menu.
            PlayerProjectManager.I.ResetAccount();
            UIPageContainer.I.SwitchToThePage<UIPlayerFirstPage>();
            
            Destroy(gameObject);
        }

        private IEnumerator GetCode()
        {
            var tempCodeRequest = VTSWebRequest.GetWebRequest(VTSEngineWebApi.GetTempCode);

            tempCodeRequest.UseSFToken();

            yield return tempCodeRequest.Run();
            
            if (!tempCodeRequest.HasError)
            {
                // A successful reply without auth_code only logs an error, and no dialog appears.
                if (tempCodeRequest.ResultDeserializedData.ContainsKey("auth_code"))
                {
                    var code = tempCodeRequest.ResultDeserializedData.GetString("auth_code");
                    var endTime = tempCodeRequest.ResultDeserializedData.GetString("expire_at");
                    // The expire_at string is passed unparsed as the timer end, with the code
                    // shown in the dialog.
                    UITimerDialog.Show("AskCode_Timer", endTime, code)
                        .SetTitle("AskCode_Title").SetIcon(_askCodeIcon);
                }
                else
                {
                    Debug.LogError("Impossible : Expiration token must be set");
                }
            }
            else
            {
                switch (tempCodeRequest.HttpCode)
                {
                    // These two codes end the coroutine silently. Any other error code has its
                    // label logged.
                    case 4001:
                    case 4017:
                        yield break;
                }

                Debug.Log(tempCodeRequest.ErrorLabel);
            }
        }

        private void DeleteMyAccount()
        {
            Popup.Show<PL.UIDeletingMyAccountPopup>().SetMenu(this);
        }

        protected override void LanguageIsChanged(object sender, string localType, string localKey)
        {
            // The version label is rebuilt after the base handler because its prefix is localized.
            base.LanguageIsChanged(sender, localType, localKey);
            if (_versionUpdateLabel != null)
            {
                DisplayVersion(_versionUpdateLabel, VTSInfos.ShortVersion);
            }
        }
    }
}
