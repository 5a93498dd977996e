/*
 * Shows a modal that collects an activation code and/or passwords, posts them to an authentication
 * endpoint picked by the activation mode, and on success either fetches a new token with the
 * resulting password or runs the caller's action directly. Create obtains an instance through
 * Prefabs.Instantiate and calls Init, which shows only the inputs the chosen mode needs and wires
 * the buttons. Every edit to the code or new-password fields reruns validation, which is what
 * enables the validate button. That button starts SendActivationCode_Coroutine, which may chain
 * into Connexion_Coroutine. The _requestSucceeded and _reconnectSucceeded flags they share let a
 * retry skip a request the server already accepted.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using System.Collections;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SYDENOR.VTS.Login
{
	public class UIActivationCodePopup : UIPopup
	{
		[SerializeField]
		private TMP_Text _titleTMPLabel;

		[SerializeField]
		private GameObject _codeActivationLabel;

		[SerializeField]
		private TMP_Text _expiratePasswordLabel;

		[SerializeField]
		private TMP_InputField _activationCode;

		[SerializeField]
		private TMP_Text _activationCodePlaceHolder;

		[SerializeField]
		private TMP_InputField _oldPassword;

		[SerializeField]
		private TMP_InputField _newPassword;

		[SerializeField]
		private TMP_InputField _confirmNewPassword;

		[SerializeField]
		private Button _validateButton;

		[SerializeField]
		private Button _resendCodeButton;

		[SerializeField]
		private UIGraphicStyle _resendCodeButtonStyle;

		[SerializeField]
		private TMP_Text _resendCodeButtonText;

		[SerializeField]
		private Button _closeButton;

		[SerializeField]
		private WebConnexionObject _webConnexionObject;

		/// <summary>
		/// Read once in Init from whether the new-password field ended up visible. It decides
		/// whether NewPasswordHadChanged applies the password rules at all.
		/// </summary>
		private bool _newPasswordIsActif;

		private AccountManager _accountManager;

		/// <summary>
		/// Runs after success: directly when no reconnect is needed, otherwise only once the token
		/// request in Connexion_Coroutine succeeds.
		/// </summary>
		private Action _actionToDo;
		/// <summary>
		/// Invoked only from the close button, before the popup closes.
		/// </summary>
		private Action _cancel;

		/// <summary>
		/// Overwritten for each mode in Init. Of the handled modes, only ChangePassword sets it to
		/// false.
		/// </summary>
		private bool _needReconnect = true;

		/// <summary>
		/// Update compares this with the current time every frame to drive the resend button. Init
		/// and AskForResendCode both reset it to now.
		/// </summary>
		private DateTime _lastTimeCodeAskingWasSend;
		/// <summary>
		/// Filled from the new-password field only after the server accepts the request.
		/// </summary>
		public string tempPassword;
		/// <summary>
		/// Fallback for the reconnect when the new-password field is empty, as in a mode that never
		/// shows that field.
		/// </summary>
		private string _password;
		private EActivationMode _activationMode;
		/// <summary>
		/// Taken from the singleton at the start of each reconnect.
		/// </summary>
		private TokenWebRequest _tokenWebRequest;
		/// <summary>
		/// Reset at the start of each Connexion_Coroutine run and set only when a token was
		/// extracted, so a failed retry cannot close the popup.
		/// </summary>
		private bool _reconnectSucceeded;
		/// <summary>
		/// Once true, later validate presses only retry the reconnect, so an already-consumed code
		/// or password is not sent again.
		/// </summary>
		private bool _requestSucceeded;

		/// <summary>
		/// Defaults to SendActivation mode. The password is only needed when the reconnect cannot
		/// take it from the new-password field.
		/// </summary>
		public static UIActivationCodePopup Create(Action actionToDo, EActivationMode activationMode = EActivationMode.SendActivation, string password = null, Action cancel = null)
		{
			UIActivationCodePopup result = Prefabs.Instantiate<UIActivationCodePopup>();

			result.Init(actionToDo, activationMode, password, cancel);

			return result;
		}

		public void Init(Action actionToDo, EActivationMode activationMode, string password = null, Action cancel = null)
		{
			_password = password;
			_cancel = cancel;

			// The close button is hidden in ExpiratePassword and SetPassword, so in those modes
			// the popup can only close through a successful validation.
			_closeButton.AddListener(() => {
				_cancel?.Invoke();
				Close();
				});

			_lastTimeCodeAskingWasSend = DateTime.Now;

			_activationMode = activationMode;
			// All four inputs are hidden first, so each case below only switches on what it needs.
			// Anything a case leaves out stays hidden.
			_activationCode.gameObject.SetActive(false);
			_oldPassword.gameObject.SetActive(false);
			_newPassword.gameObject.SetActive(false);
			_confirmNewPassword.gameObject.SetActive(false);

			// A mode with no case here keeps every input hidden and leaves _needReconnect at its
			// field default of true.
			switch (_activationMode)
			{
				case EActivationMode.SendActivation:
					SetTitle("Player_ActivationCodeRequired");
					_needReconnect = true;
					_codeActivationLabel.SetActive(true);
					_activationCode.gameObject.SetActive(true);
					_activationCodePlaceHolder.Localize("Player_ActivationCode");
					_resendCodeButton.gameObject.SetActive(true);
					break;
				case EActivationMode.ChangePassword:
					SetTitle("Player_ChangePasswordTitle");
					_needReconnect = false;
					_oldPassword.gameObject.SetActive(true);
					_newPassword.gameObject.SetActive(true);
					_confirmNewPassword.gameObject.SetActive(true);
					break;
				case EActivationMode.ForgotPassword:
					SetTitle("Player_ForgotPasswordTitle");
					_needReconnect = true;
					_codeActivationLabel.SetActive(true);
					_activationCode.gameObject.SetActive(true);
					_newPassword.gameObject.SetActive(true);
					_confirmNewPassword.gameObject.SetActive(true);
					_activationCodePlaceHolder.Localize("Player_PasswordCode");
					_resendCodeButton.gameObject.SetActive(true);
					break;
				case EActivationMode.ExpiratePassword:
					SetTitle("Player_PasswordToRedefineTitle");
					_needReconnect = true;
					_expiratePasswordLabel.gameObject.SetActive(true);
					_oldPassword.gameObject.SetActive(true);
					_newPassword.gameObject.SetActive(true);
					_confirmNewPassword.gameObject.SetActive(true);
					_closeButton.SetActive(false);
					break;
				case EActivationMode.SetPassword:
					SetTitle("Player_ForceSetPassword");
					_needReconnect = true;
					_codeActivationLabel.SetActive(true);
					_activationCode.gameObject.SetActive(true);
					_activationCodePlaceHolder.Localize("Player_ActivationCode");
					_newPassword.gameObject.SetActive(true);
					_confirmNewPassword.gameObject.SetActive(true);
					_resendCodeButton.gameObject.SetActive(true);
					_closeButton.SetActive(false);
					break;
			}

			// This runs after the switch, so the resend button ends up hidden in every mode,
			// whatever the cases set.
			_resendCodeButton.gameObject.SetActive(false);

			// activeInHierarchy also depends on parent objects. It is read after the switch so it
			// reflects this mode's layout.
			_newPasswordIsActif = _newPassword.gameObject.activeInHierarchy;

			// The button stays disabled until NewPasswordHadChanged approves the current input.
			_validateButton.SetInteractable(false);

			Init();
			_accountManager = PersistentSingleton<AccountManager>.Instance;

			_validateButton.AddListener(() => {
				StartCoroutine(SendActivationCode_Coroutine());
			});

			// All three fields share one validator. The old-password field has no listener, so
			// editing it alone never changes the button state.
			_activationCode.AddListener(NewPasswordHadChanged);
			_newPassword.AddListener(NewPasswordHadChanged);
			_confirmNewPassword.AddListener(NewPasswordHadChanged);
			_actionToDo = actionToDo;

			_resendCodeButton.AddListener(AskForResendCode);
			_resendCodeButtonText.Localize("Player_ResendCode");
			_resendCodeButton.interactable = false;

			// On non-smartphone devices, focus goes to the code field when the mode shows it, and
			// to the old-password field otherwise.
			if (!AppInfos.IsSmartphone)
			{
				if (_activationCode.gameObject.activeSelf)
				{
					_activationCode.Select();
				}
				else
				{
					_oldPassword.Select();
				}
			}
		}

		private void SetTitle(string titleKey)
		{
			_titleTMPLabel.Localize(titleKey);
		}

		/// <summary>
		/// The argument is ignored: each call rereads every field. Example: with valid matching
		/// passwords, the code "12345" keeps validate disabled because its length is 5, while
		/// "123456" enables it. The error strings are localization keys handed to ShowWarning.
		/// </summary>
		private void NewPasswordHadChanged(string arg0)
		{
			string errorMessage = string.Empty;
			if (_newPasswordIsActif)
			{
				errorMessage = AccountManager.VerifyPassword(_newPassword.text);
				// Whether the two passwords match is checked only when the password rules pass, so
				// only one warning shows at a time.
				if (string.IsNullOrEmpty(errorMessage) && !_newPassword.text.Equals(_confirmNewPassword.text))
				{
					errorMessage = "Player_ConfirmPasswordDifferent";
				}
			}

			if (string.IsNullOrEmpty(errorMessage))
			{
				if (_newPasswordIsActif)
				{
					_webConnexionObject.ShowInformation("Player_ValidPassword");
				}

				bool isInteractable = true;
				if (_activationCode.gameObject.activeInHierarchy)
				{
					// Only the length is checked: any six characters enable validation.
					isInteractable = _activationCode.text.Length == 6;
				}

				_validateButton.SetInteractable(isInteractable);
			}
			else
			{
				_webConnexionObject.ShowWarning(errorMessage);
				_validateButton.SetInteractable(false);
			}

		}

		/// <summary>
		/// Stores the key on the graphic and immediately applies the matching style from
		/// StyleManager.
		/// </summary>
		private void ChangeStyle(UIGraphicStyle styleToChange, string styleKey)
		{
			styleToChange.SetStyleKey(styleKey);
			styleToChange.ApplyStyle(PersistentSingleton<StyleManager>.Instance.GetStyle(styleKey));
		}

		/// <summary>
		/// Builds the request for the current mode, then either reconnects or runs the action.
		/// SetConnecting brackets the work so validate cannot be pressed again while it is in
		/// flight.
		/// </summary>
		private IEnumerator SendActivationCode_Coroutine()
		{
			SetConnecting(true);

			// The code or password was already accepted: sending it again fails, so a retry only
			// reconnects.
			if (_requestSucceeded)
			{
				// Connexion_Coroutine calls SetConnecting(false) itself, so yield break skips
				// nothing needed.
				yield return Connexion_Coroutine();
				if (_reconnectSucceeded)
					Close();
				yield break;
			}

			// Each mode sends its own endpoint and fields. The new password is the credential the
			// later reconnect uses.
			VTSWebRequest request;
			switch (_activationMode)
			{
				case EActivationMode.ChangePassword:
				case EActivationMode.ExpiratePassword:
					Debug.Log("ChangePassword");
					request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/users/update_password");

					request.AddPostData("login",	_accountManager.Login);
					request.AddPostData("old_password",	_oldPassword.text, true);
					request.AddPostData("new_password",	_newPassword.text, true);
					break;
				case EActivationMode.ForgotPassword:
					Debug.Log("ForgotPassword");
					request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/forget_password/_reset");

					request.AddPostData("code",				_activationCode.text);
					request.AddPostData("password",	_newPassword.text, true);
					request.AddPostData("confirm_password",				_confirmNewPassword.text, true);

					break;
				case EActivationMode.SendActivation:
					Debug.Log("SendActivation");
					request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/activation/account");

					request.AddPostData("login", _accountManager.Login);
					request.AddPostData("activation_code", _activationCode.text);
                    break;
				case EActivationMode.SetPassword:
					Debug.Log("SetPassword");
					request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/activation/define_password");

					request.AddPostData("login", _accountManager.Login);
					request.AddPostData("activation_code",	_activationCode.text);
					request.AddPostData("password", _newPassword.text, true);
					break;
				// Reached only for modes the cases above do not name.
				default:
					request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/forget_password/_reset");
					request.UseSFToken();
					Debug.Log("Auth");
					request.AddPostData("activation_code", _activationCode.text);
					request.AddPostData("account",			_accountManager.Login);
					break;
			}

			request.ValideCertificate = true;
			yield return request.Run();
			// On success the popup closes unless a required reconnect failed. In that case the
			// popup stays open with validate enabled for a retry.
			if (!request.HasError)
			{
				_requestSucceeded = true;
				tempPassword = _newPassword.text;
				// This keeps validate usable so a failed reconnect can be retried through the
				// _requestSucceeded branch.
				_validateButton.SetInteractable(true);
				if (_needReconnect)
					yield return Connexion_Coroutine();
				else
					_actionToDo?.Invoke();
				// When reconnecting fails the popup stays open with the error shown.
				if (!_needReconnect || _reconnectSucceeded)
					Close();
			}
			else
			{
				// _requestSucceeded stays false, so the next press sends the whole request again.
				_webConnexionObject.ShowError(request.ErrorLabel);
			}
			// Clearing the flag also makes validate interactable again, without rerunning field
			// validation.
			SetConnecting(false);
		}

		/// <summary>
		/// Requests a token for the account login. It uses the typed new password, or _password
		/// when that field is empty.
		/// </summary>
		protected IEnumerator Connexion_Coroutine()
		{
			SetConnecting(true);
			// Clearing the flag first means the caller only sees success from this attempt.
			_reconnectSucceeded = false;
			_tokenWebRequest = PersistentSingleton<TokenWebRequest>.Instance; 
			VTSWebRequest refreshTokenRequest = _tokenWebRequest.GenerateTokenWebRequestForPassword(_accountManager.Login, string.IsNullOrEmpty(_newPassword.text) ? _password : _newPassword.text);

			yield return refreshTokenRequest.Run();

			// Both must succeed: the request must return without error and a token must be
			// extracted from its data. The account is saved before the action runs.
			if (!refreshTokenRequest.HasError && _tokenWebRequest.ExtractToken(refreshTokenRequest.ResultDeserializedData))
			{
				_accountManager.SaveAccountData();
				_reconnectSucceeded = true;
				_actionToDo?.Invoke();
			}
			else
			{
				_webConnexionObject.ShowError(refreshTokenRequest.ErrorLabel);
			}

			SetConnecting(false);
		}

		/// <summary>
		/// Recomputes the resend button's interactivity, style and label every frame.
		/// </summary>
		private void Update()
		{
			// Strictly earlier than now enables resending with the main style. Otherwise the
			// button is disabled, greyed, and labelled as already sent.
			if (_lastTimeCodeAskingWasSend < DateTime.Now)
			{
				_resendCodeButton.interactable = true;
				ChangeStyle(_resendCodeButtonStyle, "player_main");
				_resendCodeButtonText.Localize("Player_ResendCode");
			}
			else
			{
				_resendCodeButton.interactable = false;
				ChangeStyle(_resendCodeButtonStyle, "player_thunder_gray");
				_resendCodeButtonText.Localize("Player_CodeSend");
			}
		}

		/// <summary>
		/// Stamps the time before asking AccountManager to resend, so Update reflects the new
		/// request from the next frame.
		/// </summary>
		private void AskForResendCode()
		{
			_lastTimeCodeAskingWasSend = DateTime.Now;
			_accountManager.AskToResendCode();
			_resendCodeButton.interactable = false;
		}

		/// <summary>
		/// Disables validate while a request runs and mirrors the state on the connection widget.
		/// </summary>
		private void SetConnecting(bool connecting)
		{
			_validateButton.interactable = !connecting;
			_webConnexionObject.SetConnecting(connecting);
		}
	}
}
