/*
 * Popup that collects proxy login and password and stores them in the shared VTSWebRequest
 * settings. The test button runs a connection test with them and shows either a success label or a
 * localized error.
 */
using SYDENOR.VTS.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
	public class UIProxyLoginPopup : UIPopup
	{
		#region Components
		[SerializeField] private TMP_InputField _loginInput;
		[SerializeField] private TMP_InputField _passwordInput;
		[SerializeField] private Button _testButton;
		[SerializeField] private Button _validateButton;
		[SerializeField] private GameObject _connectionLabel;
		[SerializeField] protected WebConnexionObject _webConnexionObject;
		#endregion

		#region Properties
		public bool CustomTest { get; set; }
		#endregion

		protected override void OnInit()
		{
			_testButton.onClick.AddListener(delegate
			{
				StartCoroutine(TestVTSWebServices());
			});

			// Validating stores the credentials and closes without running any test.
			_validateButton.onClick.AddListener(delegate
			{
				VTSWebRequest.ProxyLogin = _loginInput.text;
				VTSWebRequest.ProxyPassword = _passwordInput.text;
				Close();
			});
		}

		public System.Collections.IEnumerator TestVTSWebServices()
		{
			_webConnexionObject.gameObject.SetActive(true);
			_webConnexionObject.SetConnecting(true);

			// Set before the request so the test uses them. They stay set even if the test fails.
			VTSWebRequest.ProxyLogin = _loginInput.text;
			VTSWebRequest.ProxyPassword = _passwordInput.text;
			// CustomTest picks both the test to run and the result flag read afterwards.
			if (CustomTest)
			{
				yield return VTSWebRequest.TestCustomVTSWebServices(false);
			}
			else
			{
				yield return VTSWebRequest.TestVTSWebServices(PL.VTSPlayerWebApi.Profil, false, false);
			}

			_webConnexionObject.SetConnecting(false);
			if (CustomTest ? VTSWebRequest.CustomInternetIsOk : VTSWebRequest.VTSWebServicesIsOk)
			{
				_webConnexionObject.gameObject.SetActive(false);
				_connectionLabel.gameObject.SetActive(true);
			}
			else
			{
				_webConnexionObject.gameObject.SetActive(true);
				_connectionLabel.gameObject.SetActive(false);
				// The same error code 101 is shown whatever caused the failure.
				_webConnexionObject.ShowError(Loc.Get(VTSWebRequest.GetErrorLocalizationKey(101)));
			}
		}
	}
}
