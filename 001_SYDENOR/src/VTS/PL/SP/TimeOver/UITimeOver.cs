/*
 * Sets up the time-over popup: the yes button retries the scenario when allowed and is disabled
 * otherwise, while the no button always ends the scenario through ScenarioMain.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.TimeOver
{
    /// <summary>
    /// Time over popup class
    /// </summary>
    public class UITimeOver : UIPlayerPopup
    {
        #region Fields
        [SerializeField]
        private Button _yesButton;

        [SerializeField]
        private Button _noButton;
        #endregion
        #region Methods
        public void Init(bool canRetry)
        {
            if (canRetry)
                _yesButton.AddListener(Retry);
            else
                _yesButton.SetInteractable(false);

            _noButton.AddListener(GoToMenu); // Always back to menu

            Init();
        }

        private void Retry()
        {
            ScenarioMain sm = ScenarioMain.Instance;

            // Unpauses before reloading the scenario scene with an instant black fade, because the
            // base popup paused the game when its open animation ended.
            sm.PauseGame(false);
            PersistentSingleton<TransitionManager>.Instance.StartSceneInstantFading("ScenarioScene", Color.black, true, true);
        }

        private void GoToMenu()
        {
            ScenarioMain.Instance.ForceEndScenario();
        }
        #endregion
    }
}
