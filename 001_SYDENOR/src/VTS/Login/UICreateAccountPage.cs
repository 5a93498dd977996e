/*
 * Base sign-up form whose five fields are checked as the user types; each field is styled green or
 * neutral, and the validate button is enabled only once all five validity flags hold. Validating
 * posts the account details to the createaccount API, then logs in with the same email and
 * password through TokenWebRequest. A successful login saves the account data and moves to the
 * profile page. A 4012 code on that login opens an activation-code popup built from the subclass's
 * prefab, and other failures show the request's error label. SetConnecting locks the inputs and
 * buttons around both requests, and subclasses supply the prefab name, the profile switch and the
 * cancel behaviour.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Account;
using UnityEngine.Networking;
using SimpleJSON;
using SYDENOR.VTS.PL;
using Paroxe.PdfRenderer;
using SYDENOR.VTS.Page;
using System;
using SYDENOR.VTS.Net;
using SYDENOR.Localization;

namespace SYDENOR.VTS.Login
{
    public abstract class UICreateAccountPage : UIPage
    {
		[SerializeField]
		private TMP_Dropdown _civility;

        [SerializeField]
		protected TMP_InputField _name;

		[SerializeField]
		protected TMP_InputField _lastName;

		[SerializeField]
		protected TMP_InputField _email;

        [SerializeField]
		protected TMP_InputField _newPassword;

		[SerializeField]
		protected TMP_InputField _confirmNewPassword;

        [SerializeField]
		protected Button _validateButton;

		[SerializeField]
		protected Button _cancelButton;

        [SerializeField]
        protected UIGraphicStyle _nameUIGraphicStyle;

        [SerializeField]
        protected UIGraphicStyle _lastNameUIGraphicStyle;

        [SerializeField]
		protected UIGraphicStyle _emailUIGraphicStyle;

		[SerializeField]
		protected UIGraphicStyle _passwordUIGraphicStyle;

		[SerializeField]
		protected UIGraphicStyle _passwordConfirmationUIGraphicStyle;

        [SerializeField]
        private WebConnexionObject _webConnexionObject;

        /// <summary>
        /// One flag per field, written only by the change handlers; CheckIfCreateIsAvailable
        /// enables validation only when all five are true.
        /// </summary>
        protected bool _nameIsValid;
        protected bool _lastNameIsValid;
        protected bool _emailIsValid;
        protected bool _passwordIsValid;
        protected bool _passwordConfirmationIsValid;

        private AccountManager _accountManager;

        protected override void Start()
		{
			_accountManager = PersistentSingleton<AccountManager>.Instance;
			_cancelButton.AddListener(OnCancel);

			// Starts disabled because every validity flag starts false.
			_validateButton.SetInteractable(false);
			_validateButton.AddListener(OnValidateClick);
			EnumDropdownExtensions.SetEnum<ECivility>(_civility);
			_name.AddListener(NameHadChanged);
			_lastName.AddListener(LastNameHadChanged);
			_email.AddListener(EmailHadChanged);
			// Both password fields route to NewPasswordHadChanged, so editing either one re-checks
			// the pair; ConfirmPasswordHadChanged is only reached from there.
			_newPassword.AddListener(NewPasswordHadChanged);
			_confirmNewPassword.AddListener(NewPasswordHadChanged);

            base.Start();
        }

        private void CheckIfCreateIsAvailable()
        {
            // Calls SetInteractable only when the state actually changes.
            bool valideFields = _nameIsValid && _lastNameIsValid && _emailIsValid && _passwordIsValid && _passwordConfirmationIsValid;
            if (_validateButton.IsInteractable() != valideFields)
            {
                _validateButton.SetInteractable(valideFields);
            }
        }

        private void NameHadChanged(string surname)
        {
            // Any non-empty text counts as valid, including whitespace alone.
            _nameIsValid = !string.IsNullOrEmpty(surname);

            ApplyStyle(_nameUIGraphicStyle, _nameIsValid);
            CheckIfCreateIsAvailable();
        }

        private void LastNameHadChanged(string lastName)
        {
            _lastNameIsValid = !string.IsNullOrEmpty(lastName);

            ApplyStyle(_lastNameUIGraphicStyle, _lastNameIsValid);
            CheckIfCreateIsAvailable();
        }

        private void EmailHadChanged(string email)
        {
            // Checked against the lowercased text, matching the lowercased login that
            // CreateAccount_coroutine sends.
            _emailIsValid = Utils.EmailIsValid(email.ToLower());

            ApplyStyle(_emailUIGraphicStyle, _emailIsValid);
            CheckIfCreateIsAvailable();
        }

        private void NewPasswordHadChanged(string newPassword)
        {
            string message = string.Empty;
            _passwordIsValid = false;
            // Needs at least seven characters; with six or fewer the password stays invalid, the
            // confirmation field is disabled, and no message is shown or cleared.
            if (_newPassword.text.Length > 6)
            {
                // An empty or null result from VerifyPassword means no rule failed; any other
                // result is the message shown as a warning.
                string verificationResult = AccountManager.VerifyPassword(_newPassword.text);
                message = string.IsNullOrEmpty(verificationResult) ? message : verificationResult;
                // Refreshes the confirmation flag and style without calling back into this method,
                // since checkPassword is false.
                ConfirmPasswordHadChanged(_confirmNewPassword.text, false);
                _passwordIsValid = string.IsNullOrEmpty(message);
                // The confirmation field can only be typed in while the new password passes.
                _confirmNewPassword.interactable = _passwordIsValid;
                if (!_passwordIsValid)
                {
                    _webConnexionObject.ShowWarning(message);
                }
                else if (!_newPassword.text.Equals(_confirmNewPassword.text))
                {
                    // The mismatch warning appears only once the confirmation is also longer than
                    // six characters. Example: new "abcdefg1" with confirm "abc" shows nothing,
                    // while confirm "abcdefg2" shows the warning.
                    if (_confirmNewPassword.text.Length > 6)
                        _webConnexionObject.ShowWarning("Player_ConfirmPasswordDifferent");
                    else
                        _webConnexionObject.ShowNothing();
                }
                else
                {
                    _webConnexionObject.ShowInformation("CreateAccount_PasswordsAreValid");
                }
            }
            else
            {
                _confirmNewPassword.interactable = false;
            }

            ApplyStyle(_passwordUIGraphicStyle, _passwordIsValid);
            CheckIfCreateIsAvailable();
        }

        private void ConfirmPasswordHadChanged(string confirmPassword, bool checkPassword = true)
        {
            // With six or fewer characters in the confirmation, the flag and style keep their
            // previous values.
            if (_confirmNewPassword.text.Length > 6)
            {
                _passwordConfirmationIsValid = _newPassword.text.Equals(_confirmNewPassword.text);

                ApplyStyle(_passwordConfirmationUIGraphicStyle, _passwordConfirmationIsValid);
            }

            if (checkPassword)
            {
                NewPasswordHadChanged(_newPassword.text);
            }
        }

        protected abstract string GetPrefabName();

        private void OnValidateClick()
        {
            StartCoroutine(CreateAccount_coroutine());
        }

        private IEnumerator CreateAccount_coroutine()
        {
            SetConnecting(true);
            // Yields until the end of the frame, so the locked controls are in place before the
            // request is built.
            yield return new WaitForEndOfFrame();

            Debug.Log("Create_User");

            VTSWebRequest request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/createaccount");
            request.ValideCertificate = true;
            request.UseSFToken();

            // The email is lowercased once and used both as the stored login and as the posted
            // login.
            string login = _accountManager.Login = _email.text.ToLower();
            _accountManager.FirstName = _name.text;
            _accountManager.LastName = _lastName.text;

            request.AddPostData("login", login);
            request.AddPostData("first_name", _name.text);
            request.AddPostData("last_name", _lastName.text);
            string civility;
            // The dropdown index is cast straight to ECivility; Mr and Mrs map to the posted
            // values "Mr" and "Mme", and any other value maps to "Unknown".
            switch ((ECivility)_civility.value)
            {
                case ECivility.Mr:
                    civility = "Mr";
                    break;
                case ECivility.Mrs:
                    civility = "Mme";
                    break;
                default:
                    civility = "Unknown";
                    break;
            }
            request.AddPostData("civility", civility);
            string appLanguage = PersistentSingleton<LocalizationManager>.Instance.GetLanguage("APP");
            // The locale is the app language, lowercased.
            request.AddPostData("locale", appLanguage.ToLower());
            request.AddPostData("creation_source", "vts_editor");
            request.AddPostData("password", _newPassword.text, true);

            yield return request.Run();

            // Only a successful creation leads to the automatic login; a creation error shows its
            // label and stops there.
            if (!request.HasError)
            {
                VTSWebRequest currentWebRequest = PersistentSingleton<TokenWebRequest>.Instance.GenerateTokenWebRequestForPassword(login, _newPassword.text);
                _accountManager.Login = login;

                yield return currentWebRequest.Run();

                // Same success test as the login page: no error and a token that ExtractToken
                // accepts.
                if (!currentWebRequest.HasError && PersistentSingleton<TokenWebRequest>.Instance.ExtractToken(currentWebRequest.ResultDeserializedData))
				{
                    _accountManager.SaveAccountData();
                    SwitchToProfilePage();
                }
                else
                {
                    if(currentWebRequest.HttpCode == 4012)
                    {
                        // The popup receives the chosen password, SwitchToProfilePage as its
                        // follow-up and OnCancel for dismissal.
                        Prefabs.Instantiate<UIActivationCodePopup>(GetPrefabName()).Init(SwitchToProfilePage, EActivationMode.SendActivation, _newPassword.text, OnCancel);
                    }
                    else
                    {
                        _webConnexionObject.ShowError(currentWebRequest.ErrorLabel);
                    }
                }
                // The login is set again after the login attempt, whatever its outcome.
                _accountManager.Login = login;
            }
            else
            {
                _webConnexionObject.ShowError(request.ErrorLabel);
            }

            // Runs on every path, including both error branches.
            SetConnecting(false);
        }

        protected abstract void SwitchToProfilePage();

        protected abstract void OnCancel();

        /// <summary>
        /// _cancelButton is optional, but every other control referenced here must be assigned.
        /// </summary>
        protected void SetConnecting(bool connecting)
        {
            _name.interactable = !connecting;
            _lastName.interactable = !connecting;
            _email.interactable = !connecting;
            _newPassword.interactable = !connecting;
            _confirmNewPassword.interactable = !connecting;
            _webConnexionObject.SetConnecting(connecting);
            _validateButton.interactable = !connecting;
            if (_cancelButton != null)
                _cancelButton.interactable = !connecting;
        }

        private void ApplyStyle(UIGraphicStyle uiGraphicStyle, bool isOk)
		{
			// Valid fields get the "player_green" style and others get "selectable01_transparent";
			// the key is stored on the component, and the matching StyleManager style is applied
			// at once.
			string styleKey = isOk ? "player_green" : "selectable01_transparent";
			uiGraphicStyle.SetStyleKey(styleKey);
			uiGraphicStyle.ApplyStyle(PersistentSingleton<StyleManager>.Instance.GetStyle(styleKey));
		}
	}
}
