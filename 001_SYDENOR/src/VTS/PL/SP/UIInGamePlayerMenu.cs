/*
 * Drives the in-game player menu. It shows or hides the inventory, history, options and badges
 * buttons from project and scenario settings and opens their popups. When the project's
 * MenuPausesGame flag is set, it pauses the scenario while the menu or a popup is open. Pausing
 * happens in OpenPopup and RefreshDisplay, and each popup unpauses at the end of its close
 * animation through AddPopupEvents. ScenarioMain's inventory visibility event lights the
 * notification markers, which are cleared when the inventory is opened.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.PL.Menu;
using SYDENOR.VTS.PL.SP.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    /// <summary>
    /// UI Element that manages next scene selection, inventory access, user show, etc.
    /// </summary>

    public class UIInGamePlayerMenu : UIPlayerMenu, IInGamePlayerMenu
    {
        #region Fields

        [Header("Menu content")]
        [SerializeField]
        private Button _inventory;
        [SerializeField]
        private GameObject[] _inventoryNotifications;
        [SerializeField]
        private Button _history;
        [SerializeField]
        private Button _options;
        [SerializeField]
        private GameObject _noSoundVisual;

        [SerializeField]
        private Button _badges;

        private ScenarioMain _sim;
        private Project _project;

        #endregion

        #region View functions
        public GameObject GameObject { get { return this.gameObject; } }
        #endregion

        #region IModel

        protected override void OnInit()
        {
            _sim = ScenarioMain.Instance;
            _project = VTSEngine.Instance.Project;

            _inventory.AddListener(OnInventoryClicked);
            // The inventory button appears only when the scenario defines at least one inventory
            // group.
            _inventory.SetActive(VTSEngine.Instance.Scenario.InventoryGroups.Count > 0);

            _history.AddListener(OnHistoryClicked);
            _history.SetActive(_project.AllowConversationHistory.Value);

            _options.AddListener(OnOptionsClicked);
            if (_noSoundVisual != null)
                _noSoundVisual.ReversedBind(VTSPlayer.Instance.UserOptions.EnableSound);

            _badges.AddListener(OnBadgesClicked);
            _badges.SetActive(VTSPlayer.Instance.InGameExperienceUsesBadges && VTSPlayer.Instance.Project.ShowBadgeInGameButton.Value);

            if (!_project.ShowMenu.Value)
                OpenMenuButton.gameObject.SetVisible(false);

            ShowInventoryNotifications(false);
            // The markers start hidden and come on at the next inventory visibility change; this
            // handler is removed in OnDestroy.
            _sim.OnInventoryVisibilityChanged += HandleOnInventoryChanged;
        }

        protected override bool DisplayExit()
        {
            // The exit button is hidden only when every condition holds: a WebGL build under
            // SCORM, exactly one scenario group holding exactly one scenario, and auto-launch on.
            // Any single difference shows it.
            return !AppInfos.WebGL || !VTSPlayer.Instance.UseScorm || _project.ScenarioGroups.Count != 1 || _project.ScenarioGroups[0].Scenarios.Count != 1 || !_project.AutoLaunch.Value;
        }
        private void PauseGame(bool value)
        {
            // Every pause or unpause requested by this menu passes this gate, so with
            // MenuPausesGame off the menu and its popups leave the scenario running.
            if (VTSEngine.Instance.Project.MenuPausesGame.Value)
                _sim.PauseGame(value);
        }
        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            if (!_project.ShowMenu.Value)
                OpenMenuButton.gameObject.SetVisible(false);

            // Pauses while the menu is open and unpauses when it closes.
            if (_project.MenuPausesGame.Value)
                PauseGame(Opened);
        }

        private void OnInventoryClicked()
        {
            TryOpenInventoryPopup();
        }

        private void TryOpenInventoryPopup()
        {
            ShowInventoryNotifications(false);

            // With no visible element, the menu closes and an empty-inventory dialog takes the
            // popup slot. The dialog is registered through AddPopupEvents, so closing it runs the
            // same unpause as the other popups.
            if (_sim.VisibleInventoryElements.Count > 0)
            {
                OpenPopup<UIInventoryPopup>();
            }
            else
            {
                // no element
                Close();
                var content = VTSEngine.GetProjectText("Simulator_Inventory_Empty");
                _currentPopup = UIDialog.ShowNotLoc(content).SetOk("Continue");
                AddPopupEvents(_currentPopup);
            }
        }

        /// <summary>
        /// Returns the inventory popup if it is already open; otherwise closes any other popup and
        /// opens the inventory. With an empty inventory the current popup is the dialog, so null is
        /// returned.
        /// </summary>
        public UIInventoryPopup OpenInventory()
        {
            if(_currentPopup != null)
            {
                UIInventoryPopup inventory = _currentPopup as UIInventoryPopup;

                if (inventory != null)
                    return inventory;

                _currentPopup.Close();
            }

            TryOpenInventoryPopup();

            return _currentPopup as UIInventoryPopup;
        }

        public UIInventoryPopup GetInventoryPopup()
        {
            UIInventoryPopup inventory = _currentPopup as UIInventoryPopup;

            return inventory != null ? inventory : null;
        }

        /// <summary>
        /// The added flag is ignored: any visibility change, addition or removal, shows the
        /// markers.
        /// </summary>
        private void HandleOnInventoryChanged(bool added)
        {
            ShowInventoryNotifications(true);
        }

        private void ShowInventoryNotifications(bool show)
        {
            foreach (GameObject notif in _inventoryNotifications)
            {
                notif.SetActive(show);
            }
        }

        private void OnHistoryClicked()
        {
            OpenPopup<UIConversationHistory>();
        }

        private void OnOptionsClicked()
        {
            OpenPopup<UIPlayerAccessibilityMenuPopup>();
        }

        private void OnBadgesClicked()
        {
            OpenPopup<UIPlayerBadgesPopup>();
            PauseGame(true);
        }

        protected override void OpenPopup<T>()
        {
            base.OpenPopup<T>();
            PauseGame(true);
        }

        protected override void AddPopupEvents(UIPopup popup)
        {
            base.AddPopupEvents(popup);

            // Unpauses only after the close animation ends, so the scenario stays paused while the
            // popup animates out.
            popup.OnCloseAnimationEndEvent += () =>
            {
                PauseGame(false);
            };
        }

        /// <summary>
        /// An empty exit message ends the scenario at once; otherwise a confirmation panel asks
        /// first and ends it on confirm.
        /// </summary>
        protected override void ExitGame()
        {
            // If Scenario Exit Message isn't null then display a confirmation before exit, else exit.
            if (string.IsNullOrEmpty(VTSEngine.Instance.Project.ScenarioExitMessage.GetText().Value))
            {
                _sim.ForceEndScenario();
                return;
            }

            Prefabs.Instantiate<UIScenarioExitConfirmationPanel>().Init();
        }

        private void OnDestroy()
        {
            if (ScenarioMain.Exists)
                _sim.OnInventoryVisibilityChanged -= HandleOnInventoryChanged;
        }
        #endregion
    }
}
