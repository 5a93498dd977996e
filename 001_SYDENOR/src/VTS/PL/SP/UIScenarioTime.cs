/*
 * Creates the scenario timer label when the scenario displays a timer, and refreshes it every
 * frame from ScenarioMain's displayed time. It counts down from the time limit only when a valid
 * limit exists and countdown is chosen.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
    public class UIScenarioTime : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        private TMP_Text _timeLabel;

        // Countdown values
        private bool _hasLimit;
        private float _duration;
        private bool _countdownDisplay;
        #endregion
        #region Methods

        public static UIScenarioTime Create(Scenario scenario)
        {
            if (scenario.TimerDisplayed.Value)
            {
                bool hasLimit = scenario.HasValidTimeLimit();
                // A countdown needs a valid limit; without one, the timer counts up even if
                // TimerCountDown is set.
                bool countdownDisplay = hasLimit && scenario.TimerCountDown.Value;

                var ust = Prefabs.Instantiate<UIScenarioTime>();
                ScenarioMain sim = ScenarioMain.Instance;

                if (sim.VR)
                {
                    sim.VRMenu.TimeContainer.AddChildNormalized(ust, true);
                    ust.transform.localEulerAngles = Vector3.zero;
                }
                else
                    sim.TopRightLayout.transform.AddChildNormalized(ust, true);

                ust.Init(hasLimit, scenario.TimeLimit.Value, countdownDisplay);
                return ust;
            }

            return null;
        }

        private void Init(bool hasLimit, float duration, bool countdownDisplay)
        {
            _hasLimit = hasLimit;
            _duration = duration;
            _countdownDisplay = countdownDisplay;

            UpdateDisplay();
        }

        private void Update()
        {
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            float displayedTime = ScenarioMain.Instance.DisplayedTime;
            // Example with a 60 second limit: at 45 seconds the countdown shows 15 and count-up
            // shows 45. At 70 seconds the clamp to 0..60 makes them show 0 and 60. Without a limit
            // there is no clamp and no countdown.
            float timeToDisplay = _countdownDisplay ? _duration - displayedTime : displayedTime;

            if (_hasLimit)
                timeToDisplay = Mathf.Clamp(timeToDisplay, 0, _duration);

            _timeLabel.text = Utils.TimeToString(timeToDisplay);
        }
        #endregion
    }
}
