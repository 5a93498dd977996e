/*
 * Unity page for signing in through an external identity provider (IdP). The IdP field is filled
 * first from the last IdP that worked, then from the configured authentication gateway if one is
 * set. VerifyIDPAndConnect checks the IdP with the server, then opens a browser login URL tagged
 * with a fresh random request ID. That ID comes back later as an AuthenticationCommand.
 * CheckConnectionData picks it up and GetAccessToken trades it for tokens, moving on to the
 * profile page when the token is valid. CheckConnectionData runs once in Start and again on every
 * PlayerCommandHandler change until CloseAnimation unsubscribes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PLM.Menu;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIConnexionToSSO : UIWebTokenPage
    {
        /// <summary>
        /// PlayerPrefs key for the IdP text. It is saved only after the server accepts the IdP, and
        /// Start reads it back to refill the field.
        /// </summary>
        private const string PREVIOUS_IDP_KEY = "PLAYER_IDP";
        [SerializeField] private Transform _menuContainer;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _testButton;
        [SerializeField] private TMP_InputField _paramTxt;
        [SerializeField] private WebConnexionObject _webConnexionObject;
        [SerializeField] private Button _skipButton;
        /// <summary>
        /// Appended to _base_url. {0} is the random request ID and {1} is the raw IdP field text.
        /// </summary>
        private const string URL_SP_PERFORM = "saml/login?requestid={0}&idp={1}";

        /// <summary>
        /// Set by each successful VerifyIDPAndConnect and read by OnTest. GetAccessToken uses the
        /// ID carried by the command, not this field.
        /// </summary>
        private string _requestID;

        private string _base_url;

        private AccountManager _accountManager;

        private PlayerCommandHandler _commandHandler;

        protected override void BeginAnimation()
        {
            
        }

        public static string GetPrefabName()
        {
            // Returns "UIConnexionToSSO", or "UIConnexionToSSOMobile" on smartphones.
            string name = typeof(UIConnexionToSSO).Name;
            if (VTSPlayer.Instance.GetDevice() != EDevice.Smartphone)
                return name;
            return name + "Mobile";
        }

        public override void CloseAnimation()
        {
            // Undoes the subscription made in Start, so a closed page no longer reacts to
            // commands.
            this._commandHandler.OnAnyChange -= CheckConnectionData;
            base.CloseAnimation();
        }

        protected override void Start()
        {
            _commandHandler = PersistentSingleton<PlayerCommandHandler>.Instance;
            _accountManager = PersistentSingleton<AccountManager>.Instance;
            _paramTxt.text = PlayerPrefs.GetString(PREVIOUS_IDP_KEY, string.Empty);
            if (!string.IsNullOrEmpty(VTSPlayer.Instance.AdditionalConfig.AuthenticationGateway.Value))
            {
                _paramTxt.text = VTSPlayer.Instance.AdditionalConfig.AuthenticationGateway.Value;
            }
            _cancelButton.AddListener(OnCancel);
            _okButton.AddListener(() => StartCoroutine(VerifyIDPAndConnect()));
            _testButton.AddListener(OnTest);

            UIPlayerConnexionMenu menu = Prefabs.Instantiate<UIPlayerConnexionMenu>();
            menu.Init();
            _menuContainer.Fit(menu.gameObject);

            string gateway = VTSEngineWebApi.ConfigFilePerform;

            // Drops the last four characters of the config endpoint to get the server root. For
            // example, a 20-character value keeps its first 16. Remove throws if the value is
            // shorter than four characters.
            _base_url = gateway.Remove(gateway.Length - 4);

            _skipButton.AddListener(() => {
                SetNoAccount();
            });
            if (!VTSPlayer.Instance.AdditionalConfig.ShowNoAccountMode.Value)
            {
                _skipButton.gameObject.SetActive(false);
            }

            // Subscribes first and then checks at once, so commands queued before this page opened
            // are handled too.
            _commandHandler.OnAnyChange += CheckConnectionData;
            CheckConnectionData();

        }

        private void OnCancel() {
            SwitchToThePage<UIPlayerConnexionPage>(UIPlayerConnexionPage.GetPrefabName());
        }

        private void CheckConnectionData()
        {
            AuthenticationCommand authenticationCommand;
            // Commands are handled in priority order: a token request ID first, then connection
            // arguments, then a player import, then errors. Each branch clears the command it has
            // consumed.
            if( _commandHandler.TryGetCommand<AuthenticationCommand>(out authenticationCommand) && !string.IsNullOrEmpty(authenticationCommand.RequestID))
            {
                StartCoroutine(GetAccessToken(authenticationCommand.RequestID));
                _commandHandler.ClearCommand<AuthenticationCommand>();
            }
            else
            {
                ConnectionArgumentsCommand connectionCommand;
                if (_commandHandler.TryGetCommand<ConnectionArgumentsCommand>(out connectionCommand))
                {
                    if (!string.IsNullOrEmpty(connectionCommand.Idp))
                    {
                        AddIdpAndVerify(connectionCommand.Idp);
                    }
                    else if (!string.IsNullOrEmpty(connectionCommand.Login))
                    {
                        // A login without an IdP belongs to the password page. The command is left
                        // uncleared so that page's CheckConnectionData can still read the login.
                        SwitchToThePage<UIPlayerConnexionPage>(UIPlayerConnexionPage.GetPrefabName());
                        return;
                    }
                    _commandHandler.ClearConnectionCommand();
                    return;
                }
                PlayerImportCommand pimc;
                if( _commandHandler.TryGetCommand<PlayerImportCommand>( out pimc ) ) {
                    if( pimc.IgnoreConnection ) {
                        this.SetNoAccount();
                    }
                    _commandHandler.ClearConnectionCommand();
                    return;
                }
                ErrorCommand errorCommand;
                 if( _commandHandler.TryGetCommand(out errorCommand)) {
                    // An ErrorCommand with code 0 is neither shown nor cleared.
                    if(errorCommand.ErrorCode != 0 ) {
                        _webConnexionObject.ShowError(Loc.Get(VTSWebRequest.GetErrorLocalizationKey(errorCommand.ErrorCode)));
                        _commandHandler.ClearCommand<ErrorCommand>();
                    }
                }
            }
        }

        public void AddIdpAndVerify( string idp ) {
            _paramTxt.text = idp;
            StartCoroutine(VerifyIDPAndConnect());
        }

        private IEnumerator VerifyIDPAndConnect() {
            // The button stays disabled until two seconds after the server answers, whatever the
            // result.
            _okButton.interactable = false;
            VTSWebRequest checkIdpRequest = VTSWebRequest.GetWebRequest( _base_url + "api/v2/idp", null, null, null, 0f, false);
            checkIdpRequest.AddPostData("idp", _paramTxt.text, false);
            yield return checkIdpRequest.Run();

            if( !checkIdpRequest.HasError ) {
                // A new 32-character ID is made for every attempt and tied to the browser login.
                // It returns through an AuthenticationCommand.
                _requestID = StringUtils.RandomString(32);

                string url = string.Format(_base_url + URL_SP_PERFORM, _requestID, _paramTxt.text);

                Debug.Log("url : " + url);
                Application.OpenURL(url);

                PlayerPrefs.SetString(PREVIOUS_IDP_KEY, _paramTxt.text);

            } else {
                // The custom code 4001 gets the localized unknown-IdP message. Any other failure
                // shows the request's own error label.
                if( checkIdpRequest.HttpCode == 4001 ) {
                    _webConnexionObject.ShowError(Loc.Get("Player_UnknowIdp"));
                } else {
                    _webConnexionObject.ShowError(checkIdpRequest.ErrorLabel);
                }
            }
            yield return new WaitForSeconds(2f);
            _okButton.interactable = true;
        }

        private IEnumerator GetAccessToken(string requestID )
        {
            VTSWebRequest refreshTokenRequest = VTSWebRequest.GetWebRequest(_base_url +"api/v2/saml/tokens/"+ requestID, null, null, null, 0f, false);
            yield return refreshTokenRequest.Run();

            if ( ! refreshTokenRequest.HasError ) {
                DictionaryData dic = refreshTokenRequest.ResultDeserializedData;
                // ExtractToken stores the token in the inherited _tokenWebRequest. On failure only
                // a log line is written.
                if( ! _tokenWebRequest.ExtractToken( dic ) ) {
                    Debug.Log("token no extract : " +dic);
                }
            } else {
                _webConnexionObject.ShowError(refreshTokenRequest.ErrorLabel);
            }
            // This is checked after both branches, so the outcome rests on the token's state
            // rather than only on this request succeeding.
            if( _tokenWebRequest.TokenIsValid ) {
                OnSuccess();
            }
        }


        private void OnSuccess() {
            _paramTxt.text = "success";
            // Clears CanChangePassword before saving, so the stored account data carries it.
            _accountManager.CanChangePassword = false;
            _accountManager.SaveAccountData();

            SwitchToThePage<UIPlayerGetProfilePage>();
        }

        private void OnTest() {
            // Writes a deep-link argument with the current _requestID under the single-instance
            // argument key in PlayerPrefs.
            PlayerPrefs.SetString(CommandHandler.SingleInstanceArgumentKey, "com-sf-vtsplayer://authentication-oauth/?requestid="+_requestID);
        }

        private void SetConnecting(bool connecting)
        {
            _webConnexionObject.SetConnecting(connecting);
        }

        public void SetNoAccount() {
            _skipButton.SetInteractable(false);
            _accountManager.NoAccountMode = true;
            _accountManager.SaveAccountData();
            // Resets IsAlreadyLoaded on the project manager before switching to the profile page.
            PersistentSingleton<PlayerProjectManager>.Instance.IsAlreadyLoaded = false;
            SwitchToThePage<UIPlayerGetProfilePage>();
        }
    }
}
