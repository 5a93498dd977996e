namespace SYDENOR.VTS.PL.Menu
{
	using System;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using SYDENOR.VTS.Menu;
	using SYDENOR.VTS.Account;
	using SYDENOR.Localization;

	public class UIPlayerMainMenu : MonoBehaviour
	{
		//tabs
		[Header("About")]
		[SerializeField]
		private Toggle _aboutButton;
		[SerializeField]
		private GameObject _uiAboutMenu;

		[SerializeField]
		private TMP_Text _copyrightLabelTMP;

		[SerializeField]
		private TMP_Text _versionLabelTMP;
		[SerializeField]
		private Button _versionButton;

		[SerializeField]
		private Button _exportLogsButton;

		[Header("Advanced menu")]
		[SerializeField]
		private Button _displayAdvancedMenuButton;
		[SerializeField]
		private GameObject _dailyCodeContainer;
		[SerializeField]
		private TMP_Text _advancedCode;
		[SerializeField]
		private Button _copyAdvancedCode;

		private int _clickAdvancedMenu;

		[Header("Language")]
		[SerializeField]
		private Toggle _languageButton;
		[SerializeField]
		private GameObject _uiLanguageMenu;
		[SerializeField]
		private UIPlayerLanguage _uiPlayerLanguage;

		[Header("Proxy")]
		[SerializeField]
		private Toggle _proxyToggle;

		[SerializeField]
		private GameObject _uiProxyMenu;

		// bottom options
		[Header("Bottom options")]
		[SerializeField]
		private Button _exit;

		protected static UIPlayerMainMenu _menu = null;

		public static UIPlayerMainMenu Create()
		{
			if(_menu != null)
			{
				Destroy(_menu.gameObject);
			}

			_menu = Prefabs.Instantiate<UIPlayerMainMenu>();

			_menu.Init();

			return _menu;
		}

		/// <summary>
		/// Sets the tab's starting state and keeps its content's visibility tied to the toggle; a
		/// null toggle leaves the content untouched.
		/// </summary>
		protected void SetTab(Toggle toggle, GameObject targetMenu, bool active = false)
		{
			if(toggle == null)
			{
				return;
			}

			targetMenu.SetActive(active);
			toggle.isOn = active;
			toggle.AddListener((bool on) =>
			{
				targetMenu.SetActive(on);
			});
		}

		//Can be overriden in VR
		public virtual void Init()
		{
			if(UIAdvancedMenu.CanBeOpened())
			{
				_displayAdvancedMenuButton.AddListener(OnAdvancedMenuClick);
			}

			// The proxy tab is kept only on standalone builds; the exit button is removed on
			// mobile players unless running under OpenXR.
			if(!AppInfos.Standalone && _proxyToggle != null)
			{
				Destroy(_proxyToggle.gameObject);
			}

			if(AppInfos.PlayerMobile && _exit != null && !AppInfos.OpenXR)
			{
				Destroy(_exit.gameObject);
			}

			SetTab(_aboutButton, _uiAboutMenu, true);

			UIUtils.DisplaySFCopyright(_copyrightLabelTMP);

			_versionButton.AddListener(this.ShowFullVersion);
			this.DisplayVersion(_versionLabelTMP, VTSInfos.ShortVersion);

			if(_exportLogsButton != null)
			{
				_exportLogsButton.AddListener(this.ExportLogs);
			}

			// Only users for whom AccountManager.UserIsSF is true see the daily code, and the copy
			// button puts that code on the clipboard.
			if(_dailyCodeContainer != null)
			{
				_dailyCodeContainer.SetActive(AccountManager.UserIsSF);
				if(AccountManager.UserIsSF)
				{
					string advancedCode = UIConsoleAccessPopup.GetDailyCode();

					_advancedCode.text = Loc.Format("Player_AdvancedMenu_AdvancedCode", advancedCode);
					_copyAdvancedCode.AddListener(() =>
					{
						Utils.CopyStringToClipboard(advancedCode);
					});
				}
			}

			SetTab(_languageButton, _uiLanguageMenu, false);
			_uiPlayerLanguage.Init();

			if(_proxyToggle != null)
			{
				_proxyToggle.AddListener(this.OnProxyClicked);
			}

			if(_exit != null)
			{
				_exit.AddListener(Utils.ExitApplication);
			}
		}

		/// <summary>
		/// Hidden entry: the fifth click disables the button, opens the advanced menu (the VR
		/// prefab for multiplayer OpenXR, the default one otherwise) and destroys this menu.
		/// </summary>
		private void OnAdvancedMenuClick()
		{
			_clickAdvancedMenu++;
			if(_clickAdvancedMenu >= 5)
			{
				_displayAdvancedMenuButton.interactable = false;
				if(AppInfos.OpenXR && VTSInfos.PlayerMulti)
				{
					Popup.Show<UIAdvancedMenu>("UIAdvancedMenuVR");
				}
				else
				{
					Popup.Show<UIAdvancedMenu>();
				}
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// The label starts with the short version; one click switches to the full version and
		/// disables the button.
		/// </summary>
		private void ShowFullVersion()
		{
			this.DisplayVersion(_versionLabelTMP, VTSInfos.Version);
			_versionButton.interactable = false;
		}

		private void DisplayVersion(TMP_Text label, string version)
		{
			label.text = Loc.Format("AboutMenu_Version") + " " + version;
		}

		private void OnProxyClicked(bool t)
		{
			_uiProxyMenu.SetActive(t);
			_uiProxyMenu.GetComponent<UIProxyMenu>().Initialize();
		}

		/// <summary>
		/// Destroys the menu once a scene transition is in progress, so it does not stay open
		/// across a scene change.
		/// </summary>
		private void Update()
		{
			if(TransitionManager.Instance.Status != ETransitionStatus.Clear)
			{
				Destroy(gameObject);
			}
		}


		/// <summary>
		/// Standalone builds export the log files; other platforms copy the console content to the
		/// clipboard.
		/// </summary>
		private void ExportLogs()
		{
			if(AppInfos.Standalone)
			{
				LogUtils.ExportLogs();
			}
			else
			{
				ConsoleManager.Instance.CopyToClipboard(true);
			}
		}

		protected virtual void LanguageIsChanged(System.Object sender, string localType, string localKey)
		{
			UIUtils.DisplaySFCopyright(_copyrightLabelTMP);
		}

		/// <summary>
		/// Checks Exists before touching Instance when unsubscribing from language changes.
		/// </summary>
		private void OnDestroy()
		{
			if(LocalizationManager.Exists)
			{
				LocalizationManager.Instance.ChangedLang -= LanguageIsChanged;
			}
		}
	}
}
