/*
 * Shows a full-screen toggle, hidden in preview and on mobile devices. A click only flips
 * Screen.fullScreen. Update polls that value, and on its first frame or when the value differs
 * from the last frame, it swaps the icon and label and rechecks the screen resolution. The display
 * therefore follows the real state, including changes not made by this button.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.Localization;

namespace SYDENOR.VTS.PL
{
    public class UIFullScreenButton : MonoBehaviour
    {
        [SerializeField] private Button _button = null;
        [SerializeField] private Image _icon = null;
        [SerializeField] private UILocalizer _localizer = null;

        [SerializeField] private Sprite _iconSetFullScreen = null;
        [SerializeField] private Sprite _iconSetWindowed = null;

        private bool _previousFullscreenState;
        private bool _initialized;

        void Start()
        {
            if (PersistentSingleton<VTSPlayer>.Instance.LaunchInfo.Preview || AppInfos.MobileDevice)
            {
                gameObject.SetActive(false);
                return;
            }

            _button.AddListener(HandleOnClick);

            _previousFullscreenState = Screen.fullScreen;
        }

        void Update()
        {
            // HACK: Check for a change at the start!
            // This is a workaround to detect if the project is launched in fullscreen by default
            // This will then set the correct icon to the fullscreen button
            if (!_initialized || Screen.fullScreen != _previousFullscreenState)
            {
                _initialized = true;
                UpdateDisplay(Screen.fullScreen);
            }

            // Recorded every frame so that only a change since the previous frame triggers a
            // refresh.
            _previousFullscreenState = Screen.fullScreen;
        }

        private void HandleOnClick()
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        private void UpdateDisplay(bool fullScreen)
        {
            // The icon and label show the action a click will take: in full screen they offer
            // windowed mode.
            if (fullScreen)
            {
                _icon.sprite = _iconSetWindowed;
                if (_localizer != null)
                    _localizer.Set("Editor_OptionMenu_FullScreenOff", "APP");
            }
            else
            {
                _icon.sprite = _iconSetFullScreen;
                if (_localizer != null)
                    _localizer.Set("Editor_OptionMenu_FullScreenOn", "APP");
            }

            UIUtils.CheckScreenResolution(false);
        }
    }
}
