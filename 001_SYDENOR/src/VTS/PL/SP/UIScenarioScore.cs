/*
 * Creates an in-game score label only when the scenario uses and shows a score and the project has
 * at least one skill. The label goes in the VR menu or the top-right layout, and every frame it
 * copies the current game's raw score.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
    public class UIScenarioScore : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        private TMP_Text _scoreLabel;

        /// <summary>
        /// Starts at int.MinValue so the first UpdateDisplay writes the label, unless the score is
        /// exactly that value.
        /// </summary>
        private int _currentScore = int.MinValue;
        #endregion
        #region Methods
        public static UIScenarioScore Create(Project project, Scenario scenario)
        {
            // Does it show the score in-game ?
            if (scenario.UseScore.Value && scenario.ShowScore.Value && project.Skills.Count > 0)
            {
                var scoreDisplay = Prefabs.Instantiate<UIScenarioScore>();
                ScenarioMain sim = ScenarioMain.Instance;

                if (sim.VR)
                {
                    sim.VRMenu.ScoreContainer.AddChildNormalized(scoreDisplay, true);
                    scoreDisplay.transform.localEulerAngles = Vector3.zero;
                    scoreDisplay.transform.FitParentRect();
                }
                else
                    sim.TopRightLayout.transform.AddChildNormalized(scoreDisplay, true);

                scoreDisplay.UpdateDisplay();
                return scoreDisplay;
            }

            return null;
        }

        private void Update()
        {
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            int rawValue = ScenarioMain.Instance.CurrentGame.ScoreRaw.Value;

            // The text is rewritten only when the score changes, which avoids a text rebuild every
            // frame.
            if (_currentScore != rawValue)
            {
                _currentScore = rawValue;
                _scoreLabel.text = rawValue.ToString();
            }
        }
        #endregion
    }
}
