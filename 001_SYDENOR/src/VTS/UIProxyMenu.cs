/*
 * Popup that edits the engine's proxy settings. OnInit binds the mode toggles and each custom and
 * PAC input to the matching ProxyInfo field and shows only the options panel that fits the mode.
 * It locks the custom inputs and mode toggles when the settings are read-only, and picks style
 * keys for the multi-player app or the others. LoadProxyPAC fetches the PAC value on demand and
 * writes it into the display label.
 */
using SYDENOR.UIStyle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIProxyMenu : UIPopup
    {
        [Header("Main options")]
        [SerializeField]
        private UIToggleGroup _proxyMode = default;

        [Header("Custom options")]
        [SerializeField]
        private GameObject _customOptionsPanel = default;
        [SerializeField]
        private TMP_InputField _urlInput = default;
        [SerializeField]
        private TMP_InputField _portInput = default;
        [SerializeField]
        private TMP_InputField _loginInput = default;
        [SerializeField]
        private TMP_InputField _passwordInput = default;

        [Header("PAC options")]
        [SerializeField]
        private GameObject _pacOptionsPanel = default;
        [SerializeField]
        private TMP_InputField _pacUrlInput = default;
        [SerializeField]
        private TMP_InputField _pacVariableInput = default;
        [SerializeField]
        private Button _loadPacButton = default;
        [SerializeField]
        private TMP_Text _pacValueDisplay = default;
        /// <summary>
        /// Kept from OnInit so LoadProxyPAC can ask whether proxy data needs loading.
        /// </summary>
        private ProxyInfo _proxyInfo = default;

        [Header("Graphic")]
        [SerializeField]
        private UIGraphicStyle _validateButton = default;
        [SerializeField]
        private UIGraphicStyle _validateBorder = default;
        [SerializeField]
        private UIGraphicStyle _closeButton = default;

        private bool _init = default;

        /// <summary>
        /// Through this method OnInit runs at most once, so repeated calls do not add listeners and
        /// bindings again.
        /// </summary>
        public void Initialize()
        {
            if (_init == false)
            {
                _init = true;
                OnInit();
            }
        }


        protected override void OnInit()
        {
            var proxyInfo = PersistentSingleton<VTSEngine>.Instance.ProxyInfo;
            _proxyInfo = proxyInfo;

            _proxyMode.Init();
            _proxyMode.ValueDataBind(proxyInfo.ProxyMode);

            // On proxy mode change, show custom options if not use, and show PAC options if use PAC
            _proxyMode.OnValueChanged.AddListener(UpdateOptionsDisplay);
            // Applied once by hand for the current mode, since the listener only reacts to later
            // changes.
            UpdateOptionsDisplay(proxyInfo.ProxyMode.Value);

            // Custom options
            _urlInput.Bind(proxyInfo.UriProxy);
            _loginInput.Bind(proxyInfo.LoginProxy);
            // The port uses a positive-integer binding, unlike the text fields around it.
            _portInput.IntPositiveDataBind(proxyInfo.PortProxy);
            _passwordInput.Bind(proxyInfo.PwdProxy);

            //PAC options
            _pacUrlInput.Bind(proxyInfo.PacUri);
            _pacVariableInput.Bind(proxyInfo.PacVariable);
            _loadPacButton.AddListener(LoadProxyPAC);

            // Read-only settings lock the four custom fields and every mode toggle; the PAC fields
            // and the load button stay editable.
            if (proxyInfo.IsReadOnly)
            {
                _urlInput.readOnly = true;
                _portInput.readOnly = true;
                _loginInput.readOnly = true;
                _passwordInput.readOnly = true;

                foreach (var toggle in _proxyMode.Toggles)
                    toggle.SetInteractable(false);
            }

            foreach (var toggle in _proxyMode.Toggles)
            {
                // The np_player keys are used for the multi-player app; the toggle and its check
                // graphic each get their own key.
                toggle.GetComponent<UIGraphicStyle>().SetStyleKey(VTSInfos.PlayerMulti ? "np_player" : "selectable03");
                toggle.graphic.GetComponent<UIGraphicStyle>().SetStyleKey(VTSInfos.PlayerMulti ? "np_player" : "main");
            }
            _closeButton?.SetStyleKey(VTSInfos.PlayerMulti ? "np_player" : "selectable03");


            _validateButton.SetStyleKey(VTSInfos.PlayerMulti ? "np_player" : "selectable_main");
            _validateBorder.SetStyleKey(VTSInfos.PlayerMulti ? "np_player" : "main");
        }

        private void UpdateOptionsDisplay(int value)
        {
            // The toggle group's int is cast straight to EProxyMode, so its values must line up
            // with the enum.
            EProxyMode mode = (EProxyMode)value;

            // Update custom options
            if (mode == EProxyMode.System || mode == EProxyMode.Default)
            {
                // For System and Default, the custom panel is made to take part in layout again
                // and is hidden with SetVisible. Any other mode shows it through
                // SetVisibleInLayout only when the mode is Custom.
                _customOptionsPanel.GetOrAddComponent<LayoutElement>().ignoreLayout = false;
                _customOptionsPanel.SetVisible(false, 0.5f);
            }
            else
                _customOptionsPanel.SetVisibleInLayout(mode == EProxyMode.Custom);
            // Update PAC options
            _pacOptionsPanel.SetVisibleInLayout(mode == EProxyMode.Pac);
        }

        private void LoadProxyPAC()
        {
            // Nothing is fetched unless ProxyInfo reports that proxy data needs loading.
            if (_proxyInfo.NeedToLoadProxyData())
            {
                StartCoroutine(PersistentSingleton<VTSEngine>.Instance.ProxyInfo.LoadProxyPACValue(value => _pacValueDisplay.text = value)); // update the display with the loaded value
            }
        }
    }
}
