/*
 * Maps a UI slider's 0–1 value onto a duration in seconds and shows the text "current / total". A
 * user drag raises OnProgressChanged with the time in seconds and marks the control as editing.
 * Update clears that flag once no button is pressed, and OnEditStateChanged fires only when the
 * flag actually changes. ShowProgress moves the slider without notifying listeners, so updates
 * made by code don't come back as user edits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.Medias
{
    public class UIProgressSlider : MonoBehaviour
    {
        private bool _isEditing;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private TMPro.TMP_Text _durationLabel;

        private float _totalDuration = 1;

        public event Action<float> OnProgressChanged = delegate { };
        public event Action<bool> OnEditStateChanged = delegate { };

        private bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;
                    OnEditStateChanged(_isEditing);
                }
            }
        }

        public void Awake()
        {
            _progressSlider.onValueChanged.AddListener(ProgressValueChanged);
            ShowProgress(0);
        }

        private void ProgressValueChanged(float value)
        {
            IsEditing = true;
            // With a duration of 120, a slider value of 0.25 gives 30 seconds. Until SetDuration
            // is called the duration is 1, so the value and the seconds match.
            float time = value * _totalDuration;
            ShowProgress(time);
            OnProgressChanged(time);
        }

        public void ShowProgress(float currentTime)
        {
            _progressSlider.SetValueWithoutNotify(currentTime / _totalDuration);
            if (_durationLabel != null)
                _durationLabel.text = Utils.TimeToString(currentTime) + " / " + Utils.TimeToString(_totalDuration);
        }

        public void Update()
        {
            if (IsEditing && !InputManager.Instance.ButtonPressed())
                IsEditing = false;
        }

        public void SetDuration(float totalDuration)
        {
            _totalDuration = totalDuration;
        }
    }
}
