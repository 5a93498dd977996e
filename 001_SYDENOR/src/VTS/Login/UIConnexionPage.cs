/*
 * Base login page that reads a login and password from its inputs, asks TokenWebRequest for a
 * password token request, and on success saves the account data and hands over to the subclass
 * through ConnexionSucceed. Subclasses decide what happens on validate, sign-up, activation popups
 * and success, and Connexion_Coroutine is the shared request path they can start. Start must run
 * before any connection, because it fetches the AccountManager and TokenWebRequest singletons that
 * the coroutine uses. SetConnecting locks and unlocks the inputs and buttons around each request,
 * and errors go to the shared WebConnexionObject.
 */
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;
using SYDENOR.VTS.PLM.PageHome;

namespace SYDENOR.VTS.Login
{
    public abstract class UIConnexionPage : UIWebTokenPage
	{
        [SerializeField]
        protected TMP_InputField _loginInput;

        [SerializeField]
        protected TMP_InputField _passwordInput;

        [SerializeField]
        protected Button _forgotPasswordButton;

        [SerializeField]
        protected GameObject _forgotPasswordWarningID;

        [SerializeField]
        protected Button _validateButton;

        [SerializeField]
        protected Button _signUpButton;

        /// <summary>
        /// Not serialized, so subclasses assign it; AutomaticConnection copies its tempPassword
        /// into the password field when it has one.
        /// </summary>
        protected UIActivationCodePopup _popup;

        [SerializeField]
        protected WebConnexionObject _webConnexionObject;

        protected string _originalLoginInputStyle;

        protected AccountManager _accountManager;

        /// <summary>
        /// Goes through GetTypedLogin, so the suffix rewrite applies on every read, both for the
        /// token request and for the value stored on AccountManager.
        /// </summary>
        protected string Login
		{
			get
			{
                return GetTypedLogin();
			}
		}

		protected string Password
		{
			get
			{
				return _passwordInput.text;
			}
		}

        protected override void Start()
        {
            _accountManager = PersistentSingleton<AccountManager>.Instance;
            _tokenWebRequest = PersistentSingleton<TokenWebRequest>.Instance;
			// Prefills the last attempted login only when the field's text is null; a field
			// holding any string, even an empty one, keeps its content.
			if(_loginInput != null && _loginInput.text == null)
            {
                _loginInput.text = AccountManager.LastLoginTry;
            }
            base.Start();
            _validateButton.AddListener(delegate { OnValidateClicked(); });
            if(_forgotPasswordButton != null)
            {
                _forgotPasswordButton.AddListener(OnForgotPasswordClick);
                
            }
            if(_forgotPasswordWarningID != null)
            {
                _forgotPasswordWarningID.SetActive(false);
            }

            if (_signUpButton != null)
            {
                _signUpButton.AddListener(OnSignUpClicked);
            }
        }

        protected string GetTypedLogin()
        {
            string login = _loginInput.text;
            if (!string.IsNullOrEmpty(login) && login.EndsWith("@sf"))
            {
                login = login.Substring(0, login.Length - "@sf".Length) + "@company.example";
            }
            return login;
        }

        protected void AutomaticConnection()
        {
            // Uses the popup's temporary password only when one exists and a password field is
            // wired; otherwise it validates with whatever the field already holds.
            if (_popup != null && !string.IsNullOrEmpty(_popup.tempPassword) && _passwordInput != null)
            {
                _passwordInput.text = _popup.tempPassword;
            }
            OnValidateClicked();
        }

        protected abstract void OnValidateClicked();

        protected abstract void OnSignUpClicked();

        protected virtual void OnForgotPasswordClick()
        {
            // Sends the forgot-password request for the current login; the callback opens the
            // activation popup in ForgotPassword mode, with ConnexionSucceed as the action to run
            // after it.
            StartCoroutine(PersistentSingleton<AccountManager>.Instance.SendForgotPassword_Coroutine(_webConnexionObject, Login, () => ShowActivationCodePopup(ConnexionSucceed, EActivationMode.ForgotPassword)));
        }

        protected IEnumerator Connexion_Coroutine()
        {
			// An empty password ends the attempt without any request, and SetConnecting(false)
			// still runs so the controls are unlocked.
			if(string.IsNullOrEmpty(Password))
			{
                SetConnecting(false);
                yield break;
			}

            SetConnecting(true);

            VTSWebRequest _currentWebRequest = _tokenWebRequest.GenerateTokenWebRequestForPassword(Login, Password);
            // The login is recorded on AccountManager before the request runs, so it holds the
            // attempted login even when the attempt fails.
            _accountManager.Login = Login;
            yield return _currentWebRequest.Run();
			// Success needs both a request without error and a token that ExtractToken accepts
			// from the deserialized result; if either fails, the HTTP code picks the popup or
			// error path.
			if(!_currentWebRequest.HasError && _tokenWebRequest.ExtractToken(_currentWebRequest.ResultDeserializedData))
			{
                _accountManager.SaveAccountData();
                ConnexionSucceed();
            }
            else
            {
                switch (_currentWebRequest.HttpCode)
                {
                    // Codes 4012 and 4013 open the activation popup in SendActivation or
                    // ExpiratePassword mode, with ConnexionSucceed as the follow-up; any other
                    // code shows the request's ErrorLabel.
                    case 4012:
                        ShowActivationCodePopup(ConnexionSucceed, EActivationMode.SendActivation);
                        break;
                    case 4013:
                        ShowActivationCodePopup(ConnexionSucceed, EActivationMode.ExpiratePassword);
                        break;
                    default:
                        AnErrorOccured(_currentWebRequest.ErrorLabel);
                        break;
                }
            }
            // Reached on both success and failure, after ConnexionSucceed, the popup or the error
            // has been triggered.
            SetConnecting(false);
        }

        protected abstract void ShowActivationCodePopup(Action action, EActivationMode eActivationMode);

        protected abstract void ConnexionSucceed();

        protected virtual void AnErrorOccured(string error)
        {
            _webConnexionObject.ShowError(error);
        }

        /// <summary>
        /// The optional controls are null-checked, but _validateButton and _webConnexionObject are
        /// used directly and must be assigned.
        /// </summary>
        protected void SetConnecting(bool connecting)
        {
            _webConnexionObject.SetConnecting(connecting);
            if(_loginInput != null)
                _loginInput.interactable = !connecting;
            if (_passwordInput != null)
                _passwordInput.interactable = !connecting;
            if(_forgotPasswordButton != null)
                _forgotPasswordButton.interactable = !connecting;
            _validateButton.interactable = !connecting;
        }
    }
}
