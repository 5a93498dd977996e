/*
 * Lets the user choose a connection environment from a toggle group and saves the chosen index in
 * PlayerPrefs, then asks for a restart. Start reads the saved index (0 when absent) and turns on
 * the matching toggle, so the stored value must be a valid index into Toggles.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIChangeURL : MonoBehaviour
    {
        public const string PLAYER_PREF_ENVIRONMENT_MODE = "VTS_ConnectionEnvironment";

        [SerializeField]
        private UIToggleGroup _modeToggles;

        [SerializeField] private Button _applicate;

        private int _connectionEnvironmentMode;

        void Start()
        {
            _connectionEnvironmentMode = PlayerPrefs.GetInt(PLAYER_PREF_ENVIRONMENT_MODE, 0);
            _modeToggles.Toggles[_connectionEnvironmentMode].isOn = true;

            _modeToggles.OnValueChanged.AddListener(OnModeChanged);
    
            _applicate.onClick.AddListener(OnApplicate);
        }
        void OnApplicate()
        {
            // The choice is persisted only here; changing a toggle alone updates just the field.
            PlayerPrefs.SetInt(UIChangeURL.PLAYER_PREF_ENVIRONMENT_MODE, _connectionEnvironmentMode);
            UIDialog.ShowNotLoc("Please restart the application to take changes into account.");
        }
        void OnModeChanged(int arg0)
        {
            _connectionEnvironmentMode = arg0;
        }
    }
}
