/*
 * Play, pause, stop and restart controls, with a fill-image progress bar and a time label. User
 * actions go through ApplyState, which updates the buttons, resets progress on Stop and raises
 * OnStateChanged. Assigning State directly, as OnEnable does, only updates the buttons. Clicking
 * the bar turns the pointer position into a time and raises OnProgressChanged, except while
 * stopped. Each button field is null-checked before use.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace SYDENOR.VTS.Medias
{

    public class UIProgressionPanel : MonoBehaviour
    {

        private EState _state;
        [SerializeField] private Button _playButton;
        [SerializeField] private Button _pauseButton;
        [SerializeField] private Button _stopButton;
        [SerializeField] private Button _restartButton;
        [SerializeField] private Button _progressButton;
        [SerializeField] private Image _progressImage;
        [SerializeField] private TMPro.TMP_Text _durationLabel;

        public event Action<EState> OnStateChanged = delegate { };
        public event Action<float> OnProgressChanged = delegate { };

        public EState State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Play shows whenever the state is not Play, pause shows only during Play, and
                // stop is hidden only when stopped. EndReached therefore shows play and stop.
                if (_playButton != null)
                    _playButton.gameObject.SetActive(_state != EState.Play);
                if (_pauseButton != null)
                    _pauseButton.gameObject.SetActive(_state == EState.Play);
                if (_stopButton != null)
                    _stopButton.gameObject.SetActive(_state != EState.Stop);
            }
        }

        public void Awake()
        {
            if (_playButton != null)
                _playButton.AddListener(Play);
            if (_pauseButton != null)
                _pauseButton.AddListener(Pause);
            if (_stopButton != null)
                _stopButton.AddListener(Stop);
            if (_restartButton)
                _restartButton.AddListener(Restart);
            if (_progressButton != null)
                _progressButton.AddListener(ProgressClicked);

        }

        public void OnEnable()
        {
            State = EState.Stop;
        }

        public void Play()
        {
            ApplyState(EState.Play);
        }

        public void Pause()
        {
            ApplyState(EState.Pause);
        }

        public void Stop()
        {
            ApplyState(EState.Stop);
        }

        public void Restart()
        {
            // Raises OnStateChanged twice, Stop then Play, and resets the progress to 0 in
            // between.
            Stop();
            Play();
        }

        private void ApplyState(EState state)
        {
            State = state;
            if (state == EState.Stop)
                ShowProgress(0);
            OnStateChanged.Invoke(_state);
        }

        private void ProgressClicked()
        {
            if (_state == EState.Stop)
                return;
            RectTransform rect = (RectTransform)_progressImage.transform;
            Rect screenRect = rect.GetWorldRect();
            // The pointer's x position within the bar's world rect gives the fraction. A rect at x
            // 100 that is 200 wide, clicked at 150, gives 0.25, which is 15 seconds for a
            // 60-second duration. The time itself is not clamped; only the fill is clamped, in
            // ShowProgress.
            float time = ((CanvasCoords.ControlPos.x - screenRect.x) / screenRect.width) * _totalDuration;
            ShowProgress(time);
            OnProgressChanged.Invoke(time);
        }

        private float _totalDuration;
        public void ShowProgress(float currentTime)
        {
            if (_progressImage != null)
                _progressImage.fillAmount = _totalDuration == 0 ? 0 : Mathf.Clamp01(currentTime / _totalDuration);
            if (_durationLabel != null)
                _durationLabel.text = Utils.TimeToString(currentTime) + " / " + Utils.TimeToString(_totalDuration);
        }

        public void SetDuration(float totalDuration)
        {
            _totalDuration = totalDuration;
        }

        public enum EState
        {
            Play,
            Pause,
            Stop,
            EndReached
        }
    }

}
