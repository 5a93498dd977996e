/*
 * Options popup that binds the subtitle and sound toggles to the player's user options. It offers
 * a fullscreen toggle only on a computer device outside the editor and WebGL. When the project
 * allows it, it fills a language dropdown from the app's languages. Update keeps the fullscreen
 * toggle in sync with changes made outside it, options are saved when the popup is destroyed, and
 * opening and closing post game events when a scenario exists.
 */
using SYDENOR.Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    public class UIPlayerOptionsPanel : UIPopup
    {
        [SerializeField] private Toggle _subtitlesToggle;
        [SerializeField] private Toggle _soundToggle;
        [SerializeField] private Toggle _fullscreenToggle;

        /// <summary>
        /// Last fullscreen state seen; Update compares against it to spot changes not made through
        /// the toggle.
        /// </summary>
        private bool _previousFullscreenState;

        [SerializeField] private GameObject _languageGameObject;
        [SerializeField] private UIStringDropdown _languageDropdown;
        [SerializeField] private TMP_Text _languageLabel;

        protected override void OnInit()
        {
            transform.FitParentRect();

            UserPlayerOptions options = VTSPlayer.Instance.UserOptions;
            _subtitlesToggle.Bind(options.EnableSubtitles);
            _soundToggle.Bind(options.EnableSound);

            var project = VTSEngine.Instance.Project;

            _previousFullscreenState = Screen.fullScreen;
            // Editor and WebGL builds hide the toggle even on a computer device.
            if (VTSPlayer.Instance.GetDevice() == EDevice.Computer && AppInfos.UnityEditor == false && AppInfos.WebGL == false)
            {
                _fullscreenToggle.isOn = Screen.fullScreen;
                _fullscreenToggle.AddListener(ToggleFullscreen);
            }
            else
            {
                _fullscreenToggle.SetActive(false);
            }

            if (project.AllowToChangeLanguage.Value)
            {
                LocalizationManager localizationManager = LocalizationManager.Instance;

                var availableLanguages = new List<string>();
                _languageDropdown.Clear();
                foreach (var kvp in localizationManager.GetLanguages("APP"))
                {
                    // Japanese is left out on WebGL unless the project requires the web CJK font.
                    if (kvp.Key == "JP" && AppInfos.WebGL && !project.RequireWebCJKFont.Value)
                        continue;

                    availableLanguages.Add(kvp.Key);
                    _languageDropdown.AddOption(kvp.Key, kvp.Value);
                }
                _languageDropdown.Refresh();

                string currentLanguage = localizationManager.GetLanguage("APP");
                // The current language is assigned before the listener below is attached, so this
                // assignment cannot reach that handler.
                _languageDropdown.Value = currentLanguage;
                _languageLabel.text = currentLanguage;
                _languageDropdown.OnValueChanged.AddListener((string languageKey) =>
                {
                    _languageLabel.text = languageKey;

                    // The choice is stored in player prefs as well as applied to the "APP"
                    // localization domain.
                    PlayerPrefs.SetString("VTS_LOCALIZATION", languageKey);
                    localizationManager.SetLanguage("APP", languageKey);
                });
            }
            else
            {
                _languageGameObject.SetActive(false);
            }

            if (ScenarioMain.Exists)
                ScenarioMain.Instance.AddGameEvent(new GameEvent("optOpen"));
        }

        protected override void OnClose()
        {
            if (ScenarioMain.Exists)
                ScenarioMain.Instance.AddGameEvent(new GameEvent("optClose"));
        }

        void OnDestroy()
        {
            // Saving on destroy covers every option changed while the popup was open.
            VTSPlayer.Instance.SaveUserOptions();
        }

        void ToggleFullscreen(bool value)
        {
            // The passed value is not used; the current state is flipped, and Update later records
            // the new state.
            Screen.fullScreen = !Screen.fullScreen;
        }

        void Update()
        {
            // Check if fullscreen was switched with shortcut
            if (_fullscreenToggle.gameObject.activeSelf && Screen.fullScreen != _previousFullscreenState)
            {
                // Runs only while the toggle is shown, for any fullscreen change, whether from a
                // shortcut or from the toggle itself.
                UIUtils.CheckScreenResolution(false);

                _previousFullscreenState = Screen.fullScreen;
                // Setting the toggle silently keeps it from calling ToggleFullscreen and flipping
                // the screen again.
                _fullscreenToggle.SetIsOnWithoutNotify(Screen.fullScreen);
            }
        }
    }
}
