/*
 * Support menu popup that swaps one tool panel at a time into a container, with a second set of
 * advanced tools hidden until they are unlocked. OnInit wires the toggles and buttons. The unlock
 * button opens UIConsoleAccessPopup, whose callback reveals the advanced tools. A static flag
 * keeps them unlocked for later instances of this menu.
 */
using SYDENOR.VTS.Account;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.Menu
{
    public class UIAdvancedMenu : UIPopup
    {
        [Header("General")]
        [SerializeField]
        Transform _prefabContainer = null;

        [Header("Normal tools")]
        [SerializeField]
        private Toggle _contactSupportToggle = null;
        [SerializeField]
        private Toggle _checkUrlAccessToggle = null;
        [SerializeField]
        private Button _showAdvancedToolsButton = null;

        [Header("Advanced tools")]
        [SerializeField]
        private Toggle _changeUrlToggle = null;
        [SerializeField]
        private Button _openConsoleButton = null;

        /// <summary>
        /// Static, so once set it outlives this popup; ShowAdvancedTools(false) never clears it.
        /// </summary>
        private static bool _advanced = false;

        /// <summary>
        /// False whenever AccountManager runs in no-account mode.
        /// </summary>
        public static bool CanBeOpened()
        {
            return !PersistentSingleton<AccountManager>.Instance.NoAccountMode;
        }

        protected override void OnInit()
        {
            base.OnInit();

            // The contact-support panel is shown by default, before any toggle is used.
            ShowSubPanel<UIContactSupport>();

            ShowSubPanelOnChecked<UIContactSupport>(_contactSupportToggle);
            ShowSubPanelOnChecked<UIModifyFolder>(_checkUrlAccessToggle);
            // Visible only when AppInfos.Win or VTSInfos.PlayerMulti is true.
            _checkUrlAccessToggle.SetActive(AppInfos.Win || VTSInfos.PlayerMulti);

            _showAdvancedToolsButton.AddListener(RequestShowAdvancedTool);
            ShowSubPanelOnChecked<UIChangeURL>(_changeUrlToggle);
            _openConsoleButton.AddListener(() => CreatePopup<UIConsoleManager>());

            // && binds before ||, so this reads (not OpenXR and already unlocked) or UserIsSF.
            // Under OpenXR an earlier unlock is therefore ignored unless UserIsSF.
            ShowAdvancedTools(!AppInfos.OpenXR && _advanced || AccountManager.UserIsSF);
        }

        private void RequestShowAdvancedTool()
        {
            UIConsoleAccessPopup popup = Popup.Show<UIConsoleAccessPopup>();
            popup.Init(() => ShowAdvancedTools(true));
        }

        private void ShowAdvancedTools(bool showAdvanced)
        {
            if (showAdvanced)
            {
                _advanced = true;
            }
            // The unlock button and the advanced controls are never visible together.
            _showAdvancedToolsButton.SetActive(!showAdvanced);
            _changeUrlToggle.SetActive(showAdvanced);
            _openConsoleButton.SetActive(showAdvanced);
        }

        private void ShowSubPanelOnChecked<T>(Toggle _verboseToggle) where T : Component
        {
            _verboseToggle.AddListenerIfOn(() => ShowSubPanel<T>());
        }

        private void ShowSubPanel<T>() where T : Component
        {
            // Clearing the container first keeps at most one panel in it.
            _prefabContainer.DestroyAllChildren(false);
            T panel = Prefabs.Instantiate<T>();
            _prefabContainer.AddChildNormalized(panel, true);
        }
    }
}
