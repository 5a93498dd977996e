/*
 * Counts down five seconds before launching a VR experience, with a skip button that launches at
 * once. Init stores the launch callback, wires the skip button, draws the starting time and starts
 * the timer coroutine before the base popup initialization. The callback runs only while the popup
 * is not closed.
 */
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.PL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIVRExperienceStartPopup : UIPopup
    {
        [SerializeField]
        private Button _skipButton;
        [SerializeField]
        private TMP_Text _timeLabel;
        [SerializeField]
        private Image _timeFillImage;

        private const float TIMER_DURATION = 5f;
        private float _time;
        private System.Action _launchAction;

        public void Init(System.Action action)
        {
            _launchAction = action;

            _skipButton.AddListener(LaunchProject);
            UpdateTimeDisplay();
            StartCoroutine(TimerCoroutine());
            base.Init();
        }

        private IEnumerator TimerCoroutine()
        {
            _time = 0;
            while (_time < TIMER_DURATION)
            {
                yield return new WaitForEndOfFrame();
                // Time advances by the frame delta after each end of frame. The label, rounded by
                // the "0" format, shows 3 at 2.6 seconds, and the fill reaches 1 at five seconds.
                _time += Time.deltaTime;
                UpdateTimeDisplay();
            }
            LaunchProject();
        }

        private void UpdateTimeDisplay()
        {
            _timeLabel.text = _time.ToString("0");
            _timeFillImage.fillAmount = _time / TIMER_DURATION;
        }

        private void LaunchProject()
        {
            if (!Closed)
            {
                _launchAction.Invoke();
            }
        }
    }
}
