/*
 * A login page for proxy credentials. The continue button is enabled only while both fields hold
 * text. The first press stores the credentials in the engine's ProxyInfo and runs a token web
 * request as a connection test. If that request does not time out, the page marks the connection
 * as good and relabels the button, so the next press moves on to the connection page instead of
 * testing again.
 */
using System.Collections;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PLM.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
	public class UIProxyCredentialsPage : UIPage
	{
		#region Exposed to inspector

		[SerializeField] private Button _menuButton;
		[SerializeField] private TMP_Text _loginLabel;
		[SerializeField] private TMP_InputField _loginInputField;
		[SerializeField] private TMP_Text _passwordLabel;
		[SerializeField] private TMP_InputField _passwordInputField;
		[SerializeField] private Button _continueButton;
		[SerializeField] private TMP_Text _buttonLabel;
		#endregion

		/// <summary>
		/// Chooses what Continue does: test the connection or navigate. Only TestConnexion sets it
		/// to true, after a request that did not time out.
		/// </summary>
		private bool _connexionIsOk = false;
		/// <summary>
		/// Static, so it is shared by all instances and survives the page being destroyed; this
		/// class only ever sets it to true, in Start.
		/// </summary>
		public static bool AlreadyDisplayed { get; private set; }

		protected override void Start()
		{
			base.Start();
			AlreadyDisplayed = true;
			_connexionIsOk = false;
			_menuButton.AddListener(() => UIPlayerMultiMenu.Create());

			//Label
			ProxyInfo proxyInfo = PersistentSingleton<VTSEngine>.Instance.ProxyInfo;
			// Server-supplied label text wins when it is non-empty; otherwise the localized
			// default key is shown.
			SetLabel(_loginLabel, proxyInfo.LoginLabel.Value, "ProxyMenu_Login");
			SetLabel(_passwordLabel, proxyInfo.PasswordLabel.Value, "ProxyMenu_Password");

			//InputField
			_loginInputField.AddListener(this.UpdateContinueButton);
			_passwordInputField.AddListener(this.UpdateContinueButton);
			// Run once here because the listeners fire only on later edits, so the button starts
			// disabled when both fields are empty.
			UpdateContinueButton();

			//ContinueButton
			_continueButton.AddListener(Continue);

			//Select loginInputField
			_loginInputField.Select();

			//Set testconnexion 
			_buttonLabel.Localize("Player_ProxyPage_TestConnexion");
		}

		/// <summary>
		/// Writes customText as-is or falls back to localizing replacementKey; null and empty are
		/// treated alike.
		/// </summary>
		private void SetLabel(TMP_Text label, string customText, string replacementKey)
		{
			if (!string.IsNullOrEmpty(customText))
			{
				label.text = customText;
			}
			else
			{
				label.Localize(replacementKey);
			}

		}

		private void UpdateContinueButton()
		{
			// Example: login "a" and password "" gives false, so the button stays disabled until
			// both fields have at least one character.
			_continueButton.interactable = !string.IsNullOrEmpty(_loginInputField.text) && !string.IsNullOrEmpty(_passwordInputField.text);
		}

		private void Continue()
		{
            ProxyInfo proxyInfo = PersistentSingleton<VTSEngine>.Instance.ProxyInfo;
            // The credentials are stored before either branch, so both the test request and the
            // next page use the values currently typed.
            proxyInfo.LoginProxy.Value = _loginInputField.text;
			proxyInfo.PwdProxy.Value = _passwordInputField.text;
			// Disabled to block repeated presses; only TestConnexion re-enables it, once the
			// request has finished.
			_continueButton.SetInteractable(false);

			if (_connexionIsOk)
			{
				UIPlayerFirstPage.CallUIConnexionPage();
			}
			else
			{
				StartCoroutine(TestConnexion());
			}
		}

		private IEnumerator TestConnexion()
		{
			VTSWebRequest request = TokenWebRequest.Instance.GenerateTokenWebRequestForPassword("demoorg/demo.example");

			// Waits for the request to complete before checking the result.
			yield return request.Run();

			_continueButton.SetInteractable(true);

			// Only a timeout counts as failure, so any response that arrives in time marks the
			// connection as good.
			if (!request.RequestIsTimeOut())
			{
				UIDialog.Show("Player_ProxyPage_ConnexionOk");
				_connexionIsOk = true;
				_buttonLabel.Localize("Continue");
			}
			else
			{
				UIDialog.Show("Player_ProxyPage_NoConnection");
				_connexionIsOk = false;
				_buttonLabel.Localize("Player_ProxyPage_TestConnexion");
			}
		}
	}
}
