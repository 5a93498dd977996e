/*
 * Generic base page shown after login that fetches the user's profile and copies it into
 * AccountManager. Start shows an initialization message, hides the cancel button, enters the
 * connecting state and runs the subclass's StartGetProfile. GetProfile_Coroutine requests
 * GetProfileAPI and sorts failures into timeout recovery, shown errors and account reset. Cancel
 * stops every running coroutine and returns to the TUIConnexionPage login page.
 */
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;

namespace SYDENOR.VTS.Login
{
    public abstract class UIGetProfilePage<TProfileData,TUIConnexionPage> : UIPage
		where TProfileData : ProfileData, new()
		where TUIConnexionPage : UIConnexionPage
    {
		/// <summary>
		/// Must be set before GetProfile_Coroutine runs, because it is the URL that coroutine
		/// requests.
		/// </summary>
		protected string GetProfileAPI
        {
			get;
			set;
		}

        [SerializeField]
		protected TMP_Text _informationLabel;

        [SerializeField]
		protected Button _cancelButton;

		[SerializeField]
		protected WebConnexionObject _webConnexionObject;

		protected AccountManager _accountManager;

		protected TProfileData _profileData;

		protected override void Start()
		{
            _informationLabel.Localize("GetProfile_Initialization");
			_accountManager = PersistentSingleton<AccountManager>.Instance;
			_cancelButton.AddListener(GoToConnexionPage);
			// Stays hidden until ShowError(true) reveals it.
			_cancelButton.gameObject.SetActive(false);
            _webConnexionObject.SetConnecting(true);
            base.Start();
			StartCoroutine(StartGetProfile());
		}

		protected abstract IEnumerator StartGetProfile();

		protected virtual void GoToConnexionPage()
		{
			StopAllCoroutines();
            SwitchToThePage<TUIConnexionPage>();
        }

        protected abstract void SwitchToTheMainPage();

		protected IEnumerator GetProfile_Coroutine()
        {
            _informationLabel.Localize("GetProfile_WaitForProfile");
            VTSWebRequest request = VTSWebRequest.GetWebRequest(GetProfileAPI);
			request.UseSFToken();
			yield return request.Run();
			// On success, the profile result fills _profileData; its first name, last name, login
			// and image go to AccountManager, which is then marked as having the profile and
			// saved.
			if (request.GetResult<TProfileData>(out _profileData))
			{
				_accountManager.FirstName = _profileData.FirstName.Value;
				_accountManager.LastName = _profileData.LastName.Value;
				_accountManager.Login = _profileData.Login.Value;
				_accountManager.TryLoadProfileImage(_profileData.Image);
				_accountManager.ProfilAlreadyAsk = true;
				_accountManager.SaveAccountData();
            }
            else
            {
                // A timeout flags the connection as down and recovers the stored account, without
                // resetting it.
                if (request.RequestIsTimeOut())
                {
                    VTSWebRequest.InternetIsOk = false;
                    _accountManager.RecoverAccount();
                }
				else
				{
					// A subclass returning true here takes full charge of the error code and skips
					// both the error display and ResetAccount.
					if (!OverrideErrorInterpretation(request.HttpCode))
					{
						// Only 4017 and TOKEN_IS_INVALID show the error and the cancel button;
						// every other code that is not overridden resets the account without a
						// message.
						if (request.HttpCode == 4017 || request.HttpCode == VTSWebRequest.TOKEN_IS_INVALID)
						{
							ShowError(true, request.ErrorLabel);
						}
						ResetAccount();
					}
				}
			}
		}

		protected virtual bool OverrideErrorInterpretation(int httpCode)
		{
			return false;
		}

		protected void ShowError(bool showError, string textToDisplay = null)
		{
			_cancelButton.gameObject.SetActive(showError);
			_webConnexionObject.ShowError(textToDisplay);
		}

		protected abstract void ResetAccount();
    }
}
