/*
 * Builds the accessibility settings panel and binds each control to the player's
 * UserPlayerOptions: font, zoom, subtitles, colour theme, sound switch and three volume sliders.
 * Init must be called once; it restores the last opened tab, creates one toggle per accessibility
 * theme and hooks handlers that push each change into the running scene (fonts on the main canvas,
 * canvas zoom, ambient volume, theme colours). Some controls depend on context: zoom is hidden on
 * mobile, and either the language button or the out-of-game theme notice is hidden depending on
 * whether an experience scene is loaded. Options are saved and the current tab remembered when the
 * panel is destroyed.
 */
namespace SYDENOR.VTS.PL.Menu
{
	using UnityEngine.UI;
	using UnityEngine;
	using SYDENOR.UIStyle;
	using SYDENOR.VTS.PL.SP.GraphPlayer;

	public class UIPlayerAccessibilityMenu : MonoBehaviour
	{
		[Header("Tabs")]
		[SerializeField]
		private UIToggleGroup _tabs;

		[Header("Texts")]
		[SerializeField]
		private UIToggleGroup _fontToggles;
		[SerializeField]
		private GameObject _zoomContainer;
		[SerializeField]
		private UISlider _zoomSlider;
		[SerializeField]
		private Toggle _enableSubtitlesToggle;

		[Header("Graphics")]
		[SerializeField]
		private Transform _colorThemesContainer;
		[SerializeField]
		private GameObject _outGameInfo;

		[SerializeField]
		private Graphic _themePreviewMain;

		[SerializeField]
		private Graphic _themePreviewMainContent;

		[SerializeField]
		private Graphic _themePreviewBackground;

		[SerializeField]
		private Graphic _themePreviewBackgroundContent;

		[Header("Sounds")]
		[SerializeField]
		private Toggle _enableSoundToggle;

		[SerializeField]
		private CanvasGroup _volumeGroup;
		[SerializeField]
		private UISlider _voiceSoundsSlider;
		[SerializeField]
		private UISlider _ambianceSoundsSlider;
		[SerializeField]
		private UISlider _effectsSoundsSlider;

		[Header("Language")]
		[SerializeField]
		private Toggle _languageButton;
		[SerializeField]
		private UIPlayerLanguage _uiPlayerLanguage;

		private VTSPlayer _player;
		private UserPlayerOptions _options;

		private bool IsMobile => AppInfos.MobileDevice || AppInfos.IsSmartphone || (VTSInfos.Editor && VTSPlayer.Instance.IsMobilePreview);

		//A static value to keep track of the last tab opened
		private static int _lastTab = -1;

		public void Init()
		{
			_player = VTSPlayer.Instance;
			_options = _player.UserOptions;

			// _lastTab stays -1 until a panel has been destroyed once, so the first opening keeps
			// the tab group's default.
			if(_lastTab >= 0)
			{
				_tabs.Value = _lastTab;
			}

			//Fonts
			this.ValueFontBind(_fontToggles, _options.FontData);
			this.SetActionOnChange(_options.FontData, this.OnFontChange);

			//Zoom
			_zoomSlider.ValueDataBind(_options.Zoom, type: EBindType.TwoWay);
			_zoomContainer.SetActive(!this.IsMobile);//On mobile, we change the zoom due to high differences of ratio. We get the same result with the pinch to zoom
			this.SetActionOnChange(_options.Zoom, this.OnZoomChange, true);


			//Subtitles
			_enableSubtitlesToggle.ValueDataBind(_options.EnableSubtitles);

			_uiPlayerLanguage.Init();


			//Graphics tab
			ToggleGroup themesGroup = _colorThemesContainer.gameObject.GetOrAddComponent<ToggleGroup>();

			foreach(AccessibilityTheme theme in AccessibilityTheme.GetAllThemes())
			{
				UIAccessibilityThemeToggle themeToggle = Prefabs.Instantiate<UIAccessibilityThemeToggle>();
				_colorThemesContainer.AddChildNormalized(themeToggle);
				themeToggle.Init(theme);

				Toggle toggle = themeToggle.GetComponentInChildren<Toggle>();

				toggle.group = themesGroup;
				// Only the toggle whose key equals the stored override starts on; a stored key
				// matching no theme leaves all of them off.
				toggle.isOn = theme.Key == _options.ColorThemeOverride.Value;

				string localKey = theme.Key;//To pass the value into the Action<>

				// Selecting a theme stores its key and refreshes the preview; localKey is a
				// per-iteration copy captured by the lambda.
				toggle.AddListenerIfOn(() =>
				{
					this.SetColorThemeOverride(localKey);
				});
			}

			// Inside an experience the out-of-game notice is hidden; outside one the language
			// button is hidden and the notice follows the chosen override.
			if(VTSPlayer.Instance.IsInExperienceScene())
			{
				_outGameInfo.SetActive(false);
			}
			else
			{
				_languageButton.SetActive(false);
				this.SetActionOnChange(_options.ColorThemeOverride, this.UpdateColorThemeOutGameInfo, true);
			}

			this.UpdateThemePreview();

			//Sound tab
			_enableSoundToggle.ValueDataBind(_options.EnableSound);
			this.SetActionOnChange(_options.EnableSound, this.OnEnableSoundChanged);

			_voiceSoundsSlider.ValueDataBind(_options.VoicesVolume, type: EBindType.TwoWay);

			_ambianceSoundsSlider.ValueDataBind(_options.AmbientVolume, type: EBindType.TwoWay);
			this.SetActionOnChange(_options.AmbientVolume, this.OnAmbiantVolumeChanged);

			_effectsSoundsSlider.ValueDataBind(_options.EffectsVolume, type: EBindType.TwoWay);

			if(PersistentSingleton<VTSPlayer>.Instance.IsInExperienceScene())
			{
				this.SetExperienceTheme();
			}
		}

		private void SetExperienceTheme()
		{
		}

		/// <summary>
		/// Stores the key and refreshes the preview swatches; inside an experience it also
		/// reapplies the player colours to the project and restyles all UI so the change shows at
		/// once.
		/// </summary>
		private void SetColorThemeOverride(string key)
		{
			_options.ColorThemeOverride.Value = key;
			this.UpdateThemePreview();

			if(VTSPlayer.Instance.IsInExperienceScene())
			{
				_player.SetPlayerColor(VTSEngine.Instance.Project, true);
				StyleManager.UpdateAllStylesUI();
			}
		}

		private void UpdateThemePreview()
		{
			ColorTemplate template;

			// When the stored key matches no theme, the preview falls back to the current
			// VTSStyles colours.
			if(AccessibilityTheme.TryGetTheme(_options.ColorThemeOverride.Value, out AccessibilityTheme theme))
			{
				template = theme.Template;
			}
			else
			{
				template = new ColorTemplate(VTSStyles.MainColor, VTSStyles.MainContentColor, VTSStyles.BackgroundColor, VTSStyles.ContentColor);
			}

			_themePreviewMain.color = template.main;
			_themePreviewMainContent.color = template.mainContent;
			_themePreviewBackground.color = template.background;
			_themePreviewBackgroundContent.color = template.backgroundContent;
		}

		private void UpdateColorThemeOutGameInfo()
		{
			_outGameInfo.SetVisible(_options.ColorThemeOverride.Value != "None");
		}

		private void OnEnableSoundChanged(bool value)
		{
			_volumeGroup.interactable = value;
		}

		/// <summary>
		/// Asks every VTSPlayerTMPText under the object named MainCanvas, inactive ones included,
		/// to reload its font; nothing happens when no MainCanvas exists.
		/// </summary>
		private void OnFontChange()
		{
			GameObject mainCanvasObject = GameObject.Find("MainCanvas");

			if(mainCanvasObject == null)
			{
				return;
			}

			VTSPlayerTMPText[] texts = mainCanvasObject.GetComponentsInChildren<VTSPlayerTMPText>(true);

			foreach(VTSPlayerTMPText text in texts)
			{
				text.UpdateFont();
			}
		}

		private void OnZoomChange(float value)
		{
			GameObject.Find("MainCanvas").GetComponent<UICanvasSizeAdapter>().ZoomChange(value);
		}

		/// <summary>
		/// Applies the new ambient volume to the project home page menu when that page exists, and
		/// to the ambient sound player when there is one.
		/// </summary>
		private void OnAmbiantVolumeChanged(float value)
		{
			if(SYDENOR.VTS.PL.UIProjectHomePage.Exists)
			{
				SYDENOR.VTS.PL.UIProjectHomePage.Instance.SetMenuVolume();
			}

			SYDENOR.VTS.PL.SP.GraphPlayer.SoundPlayer soundPlayer = SoundPlayer.GetAmbientSoundPlayer();

			if(soundPlayer != null)
			{
				soundPlayer.SetVolume();
			}
		}

		/// <summary>
		/// Saves the option changes made through the bindings and keeps the selected tab for the
		/// next panel.
		/// </summary>
		private void OnDestroy()
		{
			_player.SaveUserOptions();
			_lastTab = _tabs.Value;
		}

		/// <summary>
		/// Two-way binding between the font name option and the selected toggle index: index 0
		/// stands for "OpenSans" and index n for AccessibilityFonts[n - 1]. Example with fonts [A,
		/// B]: "B" becomes 2 and 2 becomes "B"; if IndexOf returns -1 for an unknown name, the
		/// index is 0, which maps back to "OpenSans".
		/// </summary>
		private void ValueFontBind(UIToggleGroup target, ValueData<string> source, bool reversed = false, EBindType type = EBindType.TwoWay)
		{
			ObservableToggleGroup observableGroup = target.gameObject.GetOrAddComponent<ObservableToggleGroup>();
			ValueDataConverterBind<string, int> bind = new ValueDataConverterBind<string, int>(source, target.CurrentState, type);
			EngineAssets assets = PersistentSingleton<EngineAssets>.Instance;

			bind.SetConverters(
				(string fontName) => fontName == "OpenSans" ? 0 : assets.AccessibilityFonts.IndexOf(fontName) + 1,
				(int index) => index > 0 ? assets.AccessibilityFonts[index - 1] : "OpenSans");

			observableGroup.AddBind(bind);
		}
	}
}
