/*
 * Confirmation popup for leaving the scenario. It stretches over its parent and shows the
 * project's exit message. Cancel closes it; exit closes it and then ends the scenario.
 */
using SYDENOR.VTS.PL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    public class UIScenarioExitConfirmationPanel : UIPopup
    {
        [SerializeField]
        private TMP_Text _label;
        [SerializeField]
        private Button _exitButton;
        [SerializeField]
        private Button _cancelButton;

        protected override void OnInit()
        {
            transform.FitParentRect();

            _label.LocalizedContentBind(VTSEngine.Instance.Project.ScenarioExitMessage);
            _exitButton.AddListener(Exit);
            _cancelButton.AddListener(Close);
        }

        private void Exit()
        {
            Close();
            ScenarioMain.Instance.ForceEndScenario();
        }
    }
}
