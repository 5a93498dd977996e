using SYDENOR.VTS.PL;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    /// <summary>
    /// Contains referenceces to the UI panel used to display times & score of the current Scenario.
    /// Manages it's open animation & the 'Quit' button display in game.
    /// </summary>
    public class UIVRMenu : MonoBehaviour, IInGamePlayerMenu
    {
        #region Fields
        [SerializeField]
        private Toggle _openMenuToggle;
        [SerializeField]
        private Button _exitButton;
        [SerializeField]
        private Transform _scoreContainer;
        [SerializeField]
        private Transform _timeContainer;

        private ScenarioMain _scenarioMain;
        private Vector3 _exitButtonStartPos;
        #endregion

        #region Properties
        public Transform ScoreContainer { get { return _scoreContainer; } }
        public Transform TimeContainer { get { return _timeContainer; } }

        public GameObject GameObject { get { return gameObject; } }

        public bool Opened => _openMenuToggle.isOn;
        #endregion

        #region Methods

        /// <summary>
        /// Static constructor : for VR use only ! 
        /// Prefab depend on the used input system.
        /// </summary>
        public static UIVRMenu Instantiate()
        {
            if (AppInfos.InputSystem == EInput.Controller)
                return Prefabs.Instantiate<UIVRMenu>("UIOVRMenu");
            else
                // UIVRMenu is the no-controller prefab.
                return Prefabs.Instantiate<UIVRMenu>();
        }

        /// <summary>
        /// Add the toggle & button callbacks. Initiate exit button position.
        /// </summary>
        private void Start()
        {
            _scenarioMain = ScenarioMain.Instance;

            _openMenuToggle.AddListener(DisplayMenu);

            // The start position is saved once as the closed rest point; the open position is
            // always derived from it.
            _exitButtonStartPos = _exitButton.transform.localPosition;
            _exitButton.AddListener(ExitExperience);
        }

        public void SwitchState()
        {
            _openMenuToggle.SetIsOnWithoutNotify(!_openMenuToggle.isOn);
            DisplayMenu(_openMenuToggle.isOn);
        }

        /// <summary>
        /// Open : brings up the exit button.
        /// Closed : send it down under the plane of time & score displays.
        /// Also pause the scenario depending on the project field 'Menu Pauses Game'.
        /// </summary>
        /// <param name="value"> bool isOpened </param>
        public void DisplayMenu(bool value)
        {
            if (value)
            {
                // Open
                Vector3 newPos = _exitButtonStartPos + new Vector3(0, 16, 0);

                Tweener.Begin(_exitButton.gameObject, 0.25F, true).Visible().
                    Position(newPos, false).
                    Smooth(true, true, 2F).
                    SetCallback( () => { _exitButton.gameObject.ActivateRaycast(); } );
            }
            else
            {
                // Close
                _exitButton.gameObject.DeactivateRaycast();

                Tweener.Begin(_exitButton.gameObject, 0.25F, true).Hidden().
                    Position(_exitButtonStartPos, false).
                    Smooth(true, true, 2F);
            }

            // Pausing follows the toggle state, so closing the menu also unpauses.
            if (VTSEngine.Instance.Project.MenuPausesGame.Value)
                _scenarioMain.PauseGame(value);
        }

        private void ExitExperience()
        {
            // XR is stopped by hand only when not running through OpenXR.
            if (ManualXRControl.IsVRActif && !AppInfos.OpenXR)
                ManualXRControl.StopXR();

            // The game is unpaused before exiting so the paused state does not carry over.
            ScenarioMain.Instance.PauseGame(false);
            VTSPlayer.Instance.ExitExperience();
        }
        #endregion
    }
}
