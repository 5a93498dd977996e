/*
 * Two-step Unity login page. Validating first sends a login-only request, and the page reads its
 * custom error code. If the code allows it, a password field opens and the next validation runs
 * the full Connexion_Coroutine. Editing the login closes password mode and clears _loginIsOk, so
 * the next validation starts over at step one. Pending PlayerCommandHandler commands can route to
 * SSO, run the login check, or switch to no-account mode. Start also wires the connection menu,
 * the skip and SSO buttons, an optional update banner and a settings popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using Paroxe.PdfRenderer;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Login;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PLM.Menu;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerConnexionPage : UIConnexionPage
    {
        [SerializeField] protected Transform _menuContainer;
        [SerializeField] private GameObject _passwordContainer;
        [SerializeField] private GameObject _footPageContainer;
        [SerializeField] private Button _skipButton;
        [SerializeField] private Button _connectExterne;
        [SerializeField] private Button _paramButton;

        [SerializeField] private TMP_Text _updateIsAvailable;
        [SerializeField] private GameObject _updateContainer;
        [SerializeField] private Button _updateButton;

        private PlayerCommandHandler _commandHandler;

        public static string GetPrefabName()
        {
            string result = typeof(UIPlayerConnexionPage).Name;
            // The result is "UIPlayerConnexionPage", with "VR" or "Mobile" added for those
            // devices.
            if (VTSPlayer.Instance.GetDevice() == EDevice.VRHeadset)
            {
                result += "VR";
            }
            else if (VTSPlayer.Instance.GetDevice() == EDevice.Smartphone)
            {
                result += "Mobile";
            }

            return result;
        }
        protected override void BeginAnimation()
        {
            // With controller input, the layout is rebuilt as the page opens.
            _duration = 0.25f;
            if(AppInfos.useControllerInput)
                this.ForceRebuildLayout();
        }

        public override void CloseAnimation()
        {
            if(_footPageContainer!=null)
                AnimEndElement(_footPageContainer,50f,0.25f, null);

            // Undoes the subscription made in Start.
            this._commandHandler.OnAnyChange -= CheckConnectionData;
        }

        private bool _passwordMode = false;
        /// <summary>
        /// True once the login step has returned code 4011. While it is true, OnValidateClicked
        /// runs the full connection instead of checking the login again.
        /// </summary>
        private bool _loginIsOk = false;

        protected override void Start()
        {
            // The stored account is reset before anything else, so the page always starts with no
            // logged-in account.
            PersistentSingleton<AccountManager>.Instance.ResetAccount(true);
            _commandHandler = PersistentSingleton<PlayerCommandHandler>.Instance;
            _commandHandler.OnAnyChange += CheckConnectionData;
            // Pending commands are handled before base.Start and before the menu is built. A
            // command that switches page does so straight away.
            CheckConnectionData();
            base.Start();
            UIPlayerConnexionMenu menu =  Prefabs.Instantiate<UIPlayerConnexionMenu>();
            menu.Init();
            _menuContainer.Fit(menu.gameObject);
            _skipButton.AddListener(() => { SetNoAccount(); });

            // The SSO button is wired only outside OpenXR, and only when the page has one.
            if (_connectExterne != null && !AppInfos.OpenXR)
            {
                _connectExterne.AddListener(() =>
                {
                    SwitchToThePage<UIConnexionToSSO>(UIConnexionToSSO.GetPrefabName());
                });
            }
            if (!VTSPlayer.Instance.AdditionalConfig.ShowSignIn.Value)
            {
                _signUpButton.gameObject.SetActive(false);
            }

            if (_loginInput != null)
            {
                _loginInput.AddListener(LoginInputOnValueChanged);
            }

            if (_updateContainer != null)
            {
                try
                {
                    UpdateManager manager = PersistentSingleton<UpdateManager>.Instance;

                    // The banner appears only if the check reports an update. On smartphones the
                    // button is shown but disabled, with no listener.
                    manager.CheckUpdate(false, () => 
                    {
                        if ( manager.UpdateAvailable ) 
                        {
                            _updateContainer.SetActive(true);
                            _updateIsAvailable.text = Loc.Format("Player_UpdateLabel", manager.VersionText);
                            if (!AppInfos.IsSmartphone)
                                _updateButton.AddListener(OnCheckUpdateClicked);
                            else
                                _updateButton.SetInteractable(false);
                        }
                    });

                }
                catch
                {
                    // Exceptions thrown while starting the update check are caught here, so the
                    // settings button below is still wired.
                    ;
                }
            }
            _paramButton?.AddListener(OpenParams);
        }

        private void SetModePassword(bool mode)
        {
            _passwordMode = mode;
            if (_passwordMode)
            {
                _passwordContainer.SetActive(true);
                if (_passwordInput != null)
                {
                    _passwordInput.Select();
                }

                if (_forgotPasswordButton != null) _forgotPasswordButton.gameObject.SetActive(true);
                if (_forgotPasswordWarningID != null) _forgotPasswordWarningID?.SetActive(false);

                AnimStartElement(_passwordContainer, 50f, 0.15f, null);

                // The login is lowercased before the email check. If it is not a valid email, the
                // forgot-password button is hidden, the warning is shown and the password field is
                // not focused.
                if (!Utils.EmailIsValid(Login.ToLower()))
                {
                    _forgotPasswordButton.gameObject.SetActive(false);
                    if (_forgotPasswordWarningID != null) _forgotPasswordWarningID?.SetActive(true);
                }
                else
                {
                    // Focus is deferred to the end of the frame through SelectPasswordInputField.
                    StartCoroutine(SelectPasswordInputField());
                }
            }
            else
            {
                // Leaving password mode forces the login check again. The password is cleared and
                // the container hidden only after the closing animation ends.
                _loginIsOk = false;
                AnimEndElement(_passwordContainer, 50f, 0.25f, () =>
                {
                    if (_passwordInput != null)
                        _passwordInput.text = string.Empty;
                    _passwordContainer.SetActive(false);
                });
            }
        }

        private void LoginInputOnValueChanged(string arg0)
        {
            if (_passwordMode)
                SetModePassword(false);

        }

        protected override void OnValidateClicked()
        {
            if (_loginIsOk)
                StartCoroutine(Connexion_Coroutine());
            else
                StartCoroutine(Authentication_Coroutine(HandleLoginResponse));
        }

        protected override void OnSignUpClicked()
        {
            SwitchToThePage<UIPlayerCreateAccountPage>();
        }

        /// <summary>
        /// Handler used for logins that arrive by command. Code 4011 leads to password mode, or
        /// straight to connecting on OpenXR. Code 4015 opens account creation, except on OpenXR.
        /// Any other code shows the error label.
        /// </summary>
        private void HandleLoginResponseOnCommand(VTSWebRequest authenticationRequest)
        {
            switch (authenticationRequest.HttpCode)
            {
                case 4011:
                    _loginIsOk = true;
                    if (AppInfos.OpenXR)
                        StartCoroutine(Connexion_Coroutine());
                    else
                        SetModePassword(true);
                    break;
                case 4015:
                    if (!AppInfos.OpenXR)
                        OnSignUpClicked();
                    break;
                default:
                    _webConnexionObject.ShowError(authenticationRequest.ErrorLabel);
                    break;
            }
        }

        /// <summary>
        /// Puts the login into the field when there is one, then runs the login check with the
        /// command handler.
        /// </summary>
        public void VerifyLogin(string login)
        {
            if (_loginInput != null)
                _loginInput.text = login;
            StartCoroutine(Authentication_Coroutine(HandleLoginResponseOnCommand));
        }

        public void SetNoAccount()
        {
            _skipButton.SetInteractable(false);
            // Fetched lazily here, because this can run from CheckConnectionData before the rest
            // of Start.
            if (_accountManager == null)
                this._accountManager = PersistentSingleton<AccountManager>.Instance;
            this._accountManager.NoAccountMode = true;
            this._accountManager.SaveAccountData();
            PersistentSingleton<PlayerProjectManager>.Instance.IsAlreadyLoaded = false;
            SwitchToThePage<UIPlayerGetProfilePage>(UIPlayerGetProfilePage.GetPrefabName());
        }


        /// <summary>
        /// Handler used for the validate button. It differs from the command handler only in code
        /// 4014, which opens the activation-code popup in set-password mode outside OpenXR.
        /// </summary>
        private void HandleLoginResponse(VTSWebRequest authenticationRequest)
        {
            switch (authenticationRequest.HttpCode)
            {
                case 4011:
                    _loginIsOk = true;
                    if (AppInfos.OpenXR )
                        StartCoroutine(Connexion_Coroutine());
                    else
                        SetModePassword(true);
                    break;
                case 4014:
                    if (!AppInfos.OpenXR )
                        _popup = UIActivationCodePopup.Create(ConnexionSucceed, EActivationMode.SetPassword);
                    break;
                default:
                    _webConnexionObject.ShowError(authenticationRequest.ErrorLabel);
                    break;
            }
        }

        private IEnumerator Authentication_Coroutine(System.Action<VTSWebRequest> actionOnResponse)
        {
            SetConnecting(true);

            // Checks that the web services answer before sending the login. If they do not, the
            // error message for code 0 is shown and the coroutine stops.
            yield return VTSWebRequest.TestVTSWebServices(VTSPlayerWebApi.Profil,true);

            if( ! VTSWebRequest.VTSWebServicesIsOk) {
                SetConnecting(false);
                this._webConnexionObject.ShowError( Loc.Get(VTSWebRequest.GetErrorLocalizationKey(0)));
                 yield break;
            }
            // The request carries only the login, so the server's answer is read as a status for
            // that login.
            VTSWebRequest authenticationRequest = this._tokenWebRequest.GenerateTokenWebRequestForPassword(Login);
            
            // The login is stored on the account manager before the request runs, whatever the
            // answer.
            _accountManager.Login = this.Login;

            yield return authenticationRequest.Run();

            if(!authenticationRequest.HasError)
            {
                Debug.Log("impossible");
            }
            else
            {
                // Timeouts show their error label directly. Every other error response goes to the
                // handler passed in.
                if(authenticationRequest.RequestIsTimeOut())
                {
                    this._webConnexionObject.ShowError( authenticationRequest.ErrorLabel);
                }
                else
                {
                    actionOnResponse.Invoke(authenticationRequest);
                }
            }
            SetConnecting(false);
        }

        private void CheckConnectionData()
        {
            ConnectionArgumentsCommand cac;
            if (_commandHandler.TryGetCommand<ConnectionArgumentsCommand>(out cac))
            {
                // An IdP hands off to the SSO page without clearing the command, and that page's
                // CheckConnectionData then verifies and clears it. On OpenXR the IdP is ignored
                // and the login path is taken instead.
                if (!string.IsNullOrEmpty(cac.Idp) && !AppInfos.OpenXR)
                {
                    SwitchToThePage<UIConnexionToSSO>(UIConnexionToSSO.GetPrefabName());
                }
                else
                {
                    if (!string.IsNullOrEmpty(cac.Login))
                    {
                        VerifyLogin(cac.Login);
                    }
                    // The connection command is cleared even when it had no login.
                    _commandHandler.ClearConnectionCommand();
                }
                return;
            }
            PlayerImportCommand pimc;
            if (_commandHandler.TryGetCommand<PlayerImportCommand>(out pimc))
            {
                if (pimc.IgnoreConnection)
                {
                    this.SetNoAccount();
                }
                // The connection command is cleared whether or not IgnoreConnection was set.
                _commandHandler.ClearConnectionCommand();
            }
        }

        protected override void ConnexionSucceed()
        {
            SwitchToThePage<UIPlayerGetProfilePage>(UIPlayerGetProfilePage.GetPrefabName());
        }

        protected override void ShowActivationCodePopup(System.Action action, EActivationMode eActivationMode)
        {
            _popup = UIActivationCodePopup.Create(action, eActivationMode);
        }

        private IEnumerator SelectPasswordInputField()
        {
            yield return new WaitForEndOfFrame();
            if (_passwordInput != null)
            {
                _passwordInput.ActivateInputField();
                _passwordInput.Select();
            }
        }

        private void OnCheckUpdateClicked()
        {
            Application.OpenURL(PersistentSingleton<UpdateManager>.Instance.UpdateLink.Value);
        }

        private void OpenParams()
        {
            // Opens the popup prefab by name and initializes its multi-menu component.
            var up = UIPopup.CreatePopup<UIPopup>("UIPlayerMenuVR");
            up.GetComponent<UIPlayerMultiMenu>().Init();
        }
    }
}
