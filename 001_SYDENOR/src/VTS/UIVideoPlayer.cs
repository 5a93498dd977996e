/*
 * Plays a video from a path on a RawImage, with optional replay, pause, skip, jump and progress
 * controls. Create instantiates the prefab, then Init reads PlayVideoParams, wires the buttons and
 * progress slider and starts LoadVideo. In online mode LoadVideo may swap the path for a fetched
 * link, then configures the child VideoPlayer for URL playback and prepares it. Preparation, or
 * the iOS web path, sets VideoIsReady, which gates Play, Pause, Stop and Update. Seeks pause
 * playback, remember the target time and resume in seekCompleted if playback was running; loop
 * points and Stop raise OnEndEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PL;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace SYDENOR.VTS {
    /// <summary>
    /// Contains core parameters to play video
    /// </summary>
    public class PlayVideoParams {
        
        /// <summary>
        /// Video to play path
        /// </summary>
        public string path;

        /// <summary>
        /// Triggered when video ends
        /// </summary>
        public Action onFinish;

        /// <summary>
        /// loop sets VideoPlayer.isLooping, and each allow flag decides whether Init shows the
        /// matching control.
        /// </summary>
        public bool loop;
        public bool useBackground;
        public bool allowReplay;
        public bool allowPause;
        public bool allowSkip;
        /// <summary>
        /// Shows the progress slider and jump buttons; jump buttons are still hidden after
        /// preparation for videos under 20 seconds.
        /// </summary>
        public bool allowProgressControl;
        /// <summary>
        /// Defaults: playback starts once prepared, sound is on at 0.8 volume, and the image keeps
        /// the video's aspect ratio.
        /// </summary>
        public bool playWhenReady = true;
        public bool sound = true;
        /// <summary>
        /// Init treats a volume of exactly 0 as sound off.
        /// </summary>
        public float volume = 0.8f;
        public bool aspectRatioFitterActive = true;
    }

    public class UIVideoPlayer : MonoBehaviour, IDisposable {
        /// <summary>
        /// Videos shorter than this many seconds get their jump buttons hidden once prepared.
        /// </summary>
        private const float MIN_DURATION_FOR_JUMP_BUTTONS = 20f;
        /// <summary>
        /// Starts with an empty handler, so VideoIsFinished can invoke it even when no onFinish was
        /// given; Init appends PlayVideoParams.onFinish.
        /// </summary>
        public event Action OnEndEvent = () => { };


        // Widgets
        
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private RawImage _videoImage;
        [SerializeField] private Image _background;
        [SerializeField] private GameObject _loadingVisual;
        
        
        // Layous
        [SerializeField] private RectTransform _controlsContainer;

        // Action buttons
        private const float DELAY_BEFORE_AUTOCLOSE = 2f;
        [SerializeField] private GameObject _buttonsContainer;
        [SerializeField] private Button _replayButton; // Reset video and play
        [SerializeField] private Toggle _pauseToggle; // Play/Pause video
        [SerializeField] private Button _skipButton; // Stop and close

        // Jump buttons
        [SerializeField] private Button _jumpforward;
        [SerializeField] private Button _jumpbackward;
        [SerializeField] private Button _leftScreenButton;
        [SerializeField] private Button _rightScreenButton;

        // Progression bar
        [SerializeField]
        public UIProgressSlider _progressionController;

        /// <summary>
        /// Seconds without input left before the controls slide away; each input resets it to the 2
        /// second delay.
        /// </summary>
        float _lastActionTimer = DELAY_BEFORE_AUTOCLOSE;
        /// <summary>
        /// Controls start shown, so a first ShowControls(true) runs no tween.
        /// </summary>
        bool _controlsDisplayed = true;

        bool _playWhenReady;
        bool _loop;
        bool _sound;
        bool _aspectRatioFitterActive = true;

        /// <summary>
        /// Target of a pending seek, or -1 when none; Time reports it while the player's own time
        /// may still be old, and Update clears it once playback runs.
        /// </summary>
        float _videoSeekTime = -1;


        public VideoPlayer VideoPlayer { get; private set; }

        public bool IsPlaying {
            get { return VideoPlayer?.isPlaying ?? false; }
        }

        public float Volume {
            get { return _audioSource != null ? _audioSource.volume : 0f; }
            set {
                // The project maps the requested volume; without a project it is scaled by 0.8, so
                // 1 becomes 0.8. The result is clamped to 0..1 and applied to both the AudioSource
                // and the player's direct audio track 0.
                Project p = VTSEngine.Instance.Project;
                float v = p != null ? p.GetVideoVolume(value) : (value * 0.8f);
                
                v = Mathf.Clamp01(v);
                
                if(_audioSource != null)
                    _audioSource.volume = v;

                if (VideoPlayer != null)
                    VideoPlayer.SetDirectAudioVolume(0, v);
            }
        }

        /// <summary>
        /// Only mutes the AudioSource; the player's direct audio track is set separately in
        /// LoadVideo.
        /// </summary>
        public bool Mute {
            set { _audioSource.mute = value; }
        }

        /// <summary>
        /// Image showing the video
        /// </summary>
        public RawImage VideoImage {
            get { return _videoImage; }
        }

        /// <summary>
        /// Minimal Image object behind video player -> can be used as blur image
        /// </summary>
        public Image Background {
            get { return _background; }
        }

        /// <summary>
        /// Replay button -> reset then play
        /// </summary>
        public Button ReplayButton {
            get { return _replayButton; }
        }

        /// <summary>
        /// Pause button -> used as a toggle
        /// </summary>
        public Toggle PauseToggle {
            get { return _pauseToggle; }
        }

        /// <summary>
        /// Skip video, close player
        /// </summary>
        public Button SkipButton {
            get { return _skipButton; }
        }

        /// <summary>
        /// Set by prepareCompleted or WebGLIOSPlay; Play, Pause, Stop, the button handlers and
        /// Update do nothing until it is true.
        /// </summary>
        public bool VideoIsReady { get; private set; }

        public bool Loop {
            get => VideoPlayer != null && VideoPlayer.isLooping;
            set { if (VideoPlayer != null) VideoPlayer.isLooping = value; }
        }

        /// <summary>
        /// Width over height of the displayed texture, e.g. 1280x720 gives 1.7777; it falls back to
        /// 1.7777 when there is no texture or a side is zero.
        /// </summary>
        public float Ratio {
            get { return _videoImage.texture != null && _videoImage.texture.height > 0 && _videoImage.texture.width > 0
                    ? _videoImage.texture.width / (float)_videoImage.texture.height : 1.7777f; }
        }

        public float Time {
            get => VideoPlayer == null ? 0f : (_videoSeekTime >= 0 ? _videoSeekTime : (float)VideoPlayer.time);
            set {
                if (VideoPlayer != null)
                    Seek(value);
            }
        }

        /// <summary>
        /// Length in seconds as frame count over frame rate, e.g. 3000 frames at 25 fps gives 120;
        /// Play passes 0 instead when the frame rate is not positive.
        /// </summary>
        float Duration {
            get { return VideoPlayer.frameCount / VideoPlayer.frameRate; }
        }

        /// <summary>
        /// Setting it also shows or hides the loading visual, so the spinner tracks pending seeks.
        /// </summary>
        bool Seeking {
            get { return _seeking; }
            set {
                _seeking = value;
                _loadingVisual.SetActive(_seeking);
            }
        }

        /// <summary>
        /// Only stores the target and starts the coroutine if none is running; sets in between just
        /// replace the target, so the last value wins.
        /// </summary>
        public float PlaybackSpeed {
            get => VideoPlayer == null ? 0f : (float)VideoPlayer.playbackSpeed;
            set {
                if (VideoPlayer == null)
                    return;
                
                _targetPlaybackSpeed = value;
                if (_routineChangePlaybackSpeed == null) {
                    _routineChangePlaybackSpeed = StartCoroutine(Routine_SetPlaybackSpeed());
                }
            }
        }

        float _previousChangePlaybackSpeed;
        Coroutine _routineChangePlaybackSpeed;
        float _targetPlaybackSpeed;
        private bool _seeking;

        /// <summary>
        /// Waits until at least one real second has passed since the previous speed change, then
        /// applies the target if it differs by 0.01 or more. Setting 1.5 and then 2.0 within that
        /// second applies only 2.0.
        /// </summary>
        private IEnumerator Routine_SetPlaybackSpeed() {
            while((UnityEngine.Time.realtimeSinceStartup - _previousChangePlaybackSpeed) < 1f)
                yield return null;
            
            // A difference under 0.01 counts as already applied, but the timestamp is still
            // renewed, so the next change waits another second.
            if (Math.Abs(VideoPlayer.playbackSpeed - _targetPlaybackSpeed) < 0.01f) {
                _routineChangePlaybackSpeed = null;
                _previousChangePlaybackSpeed = UnityEngine.Time.realtimeSinceStartup;
                yield break;
            }

            if (VideoPlayer.canSetPlaybackSpeed)
                VideoPlayer.playbackSpeed = _targetPlaybackSpeed;
            else
                Utils.LogError("Cannot support playback speed.");
            
            _routineChangePlaybackSpeed = null;
            _previousChangePlaybackSpeed = UnityEngine.Time.realtimeSinceStartup;

            _videoImage.texture = VideoPlayer.targetTexture;
        }

        /// <summary>
        /// Instantiates the prefab; Init must follow before anything can play.
        /// </summary>
        public static UIVideoPlayer Create() {
            return Prefabs.Instantiate<UIVideoPlayer>();
        }

        public void Init(PlayVideoParams playParams) {
            // A zero volume turns sound off entirely, so LoadVideo disables the audio track
            // instead of setting a volume.
            if (playParams.volume == 0f)
                playParams.sound = false;

            VideoIsReady = false;
            
            transform.FitParentRect();
            _aspectRatioFitterActive = playParams.aspectRatioFitterActive;
            _sound = playParams.sound;
            _loop = playParams.loop;
            // onFinish joins OnEndEvent, so it also runs at every loop point and on Stop, not only
            // when the video ends.
            if (playParams.onFinish != null)
                OnEndEvent += playParams.onFinish;

            // The image stays disabled until DelayedShow calls Show once playback passes 0.15 s.
            _videoImage.enabled = false;

            if(_background != null)
                _background.SetActive(playParams.useBackground);
            
            #region Button visibility

            if (_replayButton != null) {
                _replayButton.SetActive(playParams.allowReplay);
                _replayButton.AddListener(OnClickReplay);
            }

            if (_pauseToggle != null) {
                _pauseToggle.SetActive(playParams.allowPause);
                _pauseToggle.AddListener(OnTogglePause);
            }

            if (_skipButton != null) {
                _skipButton.SetActive(playParams.allowSkip);
                _skipButton.AddListener(Stop);
            }

            // Jump and screen buttons are optional. The two screen halves are made transparent and
            // react to double clicks.
            _jumpforward?.AddListener(JumpForward);
            _jumpbackward?.AddListener(JumpBackward);
            _leftScreenButton?.gameObject.SetTransparent();
            _leftScreenButton?.AddDoubleClickListener(OnLeftScreenDoubleClick);
            _rightScreenButton?.gameObject.SetTransparent();
            _rightScreenButton?.AddDoubleClickListener(OnRightScreenDoubleClick);
            // This visibility is overridden after preparation if the video is under 20 seconds.
            SetJumpButtonsActive(playParams.allowProgressControl);

            #endregion

            // The controls container shows if either the action buttons or the progress slider is
            // visible.
            bool rightButtonPanelVisible = playParams.allowReplay || playParams.allowPause || playParams.allowSkip;
            bool progressPanelVisible = playParams.allowProgressControl && _progressionController != null; 
            
            if (_progressionController != null) {
                _progressionController.SetActive(progressPanelVisible);
                _progressionController.OnProgressChanged += ProgressionController_OnProgressChanged;
                _progressionController.OnEditStateChanged += ProgressionController_OnEditStateChanged;
            }

            // Subscribed here and removed only in Dispose, so Dispose must run to unhook it.
            UnityPersistent.Instance.OnScreenResolutionChanged += ResizeProgressPanel;
            ResizeProgressPanel();
            
            _buttonsContainer.SetActive(rightButtonPanelVisible);
            _controlsContainer.gameObject.SetActive(rightButtonPanelVisible || progressPanelVisible);

            _playWhenReady = playParams.playWhenReady;

            // Loading runs as a coroutine, and nothing plays until preparation completes.
            StartCoroutine(LoadVideo(playParams.path, playParams.volume));
        }

        private IEnumerator LoadVideo(string path, float volume) {
            _loadingVisual.SetActive(true);
            // In online mode the path is first requested as a web resource. If the JSON response
            // is a dictionary with a "link" key, that value replaces the path; any decode failure
            // keeps the original path.
            if(VTSEngine.IsPerformOnlineMode) {
                VTSWebRequest test = VTSWebRequest.GetWebRequest(path);
                yield return test.Run();
                try {
                    Dictionary<string, object> response = new Dictionary<string, object>();
                    response = Json.Deserialize(test.Result) as Dictionary<string, object>;
                    if(response.ContainsKey("link")) {
                        path = response["link"].ToString();
                    }
                } catch {
                    Debug.Log("problem when decode link");
                }
            }
            
            // Uses the first VideoPlayer on this object or its children, so the prefab must
            // contain one.
            VideoPlayer = gameObject.GetComponentInChildren<VideoPlayer>();
            
            VideoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            // Without sound, the audio output is set to none and track 0 is disabled and muted;
            // otherwise the Volume setter applies the mapped volume.
            if (!_sound) {
                VideoPlayer.audioOutputMode = VideoAudioOutputMode.None;
                VideoPlayer.EnableAudioTrack(0, false);
                VideoPlayer.SetDirectAudioMute(0, true);
            }
            else {
                Volume = volume;
            }
            VideoPlayer.isLooping = _loop;

            // Renders through the API with a placeholder 1280x720 target texture; prepareCompleted
            // replaces it with one sized to the real video.
            VideoPlayer.renderMode = VideoRenderMode.APIOnly;
            VideoPlayer.source = VideoSource.Url;

            VideoPlayer.targetTexture = new RenderTexture(1280, 720, 0);

            VideoPlayer.url = path;

            // With this false, playback can start before a frame is ready; the image is revealed
            // later by DelayedShow.
            VideoPlayer.waitForFirstFrame = false;

            // On the iOS web build with sound, a play button is shown through WebGLCallsWrapper,
            // which is given this object's name; without sound, playback starts at once through
            // WebGLIOSPlay. Neither branch calls Prepare here.
            if (AppInfos.WebIOS) {
                if (_sound)
                {
                    VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                    VideoPlayer.EnableAudioTrack(0, true);
                    VideoPlayer.SetDirectAudioMute(0, false);
                    VideoPlayer.SetDirectAudioVolume(0, 1);
                    WebGLCallsWrapper.ShowVideoPlayButton(gameObject.name);
                }
                else
                {
                    VideoPlayer.audioOutputMode = VideoAudioOutputMode.None;
                    VideoPlayer.EnableAudioTrack(0, false);
                    VideoPlayer.SetDirectAudioMute(0, true);
                    WebGLIOSPlay();
                }
            }
            else {
                // The end and preparation handlers are hooked only while the player is still
                // unprepared.
                if (VideoPlayer.isPrepared == false) {
                    VideoPlayer.loopPointReached += VideoPlayer_loopPointReached;
                    VideoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
                   Mute = !_sound;
                }

                VideoPlayer.Prepare();
            }
        }

        /// <summary>
        /// Swaps the placeholder texture for one of the decoded frame size, marks the player ready,
        /// optionally starts playback and hides the loading visual. A 15 s clip then loses its jump
        /// buttons even with allowProgressControl set.
        /// </summary>
        void VideoPlayer_prepareCompleted(VideoPlayer source) {
            if (VideoPlayer.targetTexture != null)
                VideoPlayer.targetTexture.Release();
            VideoPlayer.targetTexture = new RenderTexture(VideoPlayer.texture.width, VideoPlayer.texture.height, 0);
            VideoIsReady = true;
            _videoImage.texture =  source.targetTexture;
           
            if (_playWhenReady)
                Play();

            _loadingVisual.SetActive(false);
            if (Duration < MIN_DURATION_FOR_JUMP_BUTTONS) {
                SetJumpButtonsActive(false);
            }
            
            ResizeProgressPanel();
        }

        /// <summary>
        /// Used on the iOS web path: waits until the player reports a width, then replaces the
        /// temporary 1280x720 texture with one of the real video size.
        /// </summary>
        IEnumerator ChangeVideoSize() {

            // Waiting for first one in case Target Texture Size could be wrong
            while (VideoPlayer.width == 0)
                yield return null;

            VideoPlayer.targetTexture.Release();
            VideoPlayer.targetTexture = RenderTexture.GetTemporary((int)VideoPlayer.width, (int)VideoPlayer.height);
            _videoImage.texture = VideoPlayer.targetTexture;
        }

        /// <summary>
        /// The slider width is 90% of this object's width minus 48, e.g. 1000 gives 852. It is
        /// recomputed at Init, on resolution changes and after preparation.
        /// </summary>
        private void ResizeProgressPanel() {
            if (_progressionController != null) {
                float maxWidth = GetComponent<RectTransform>().rect.width;
                maxWidth *= 0.9f;
                maxWidth -= 48f;

                _progressionController.GetComponent<LayoutElement>().preferredWidth = maxWidth;
            }
        }

        private void SetJumpButtonsActive(bool active) {
            _jumpforward?.SetActive(active);
            _jumpbackward?.SetActive(active);
            _leftScreenButton?.SetActive(active);
            _rightScreenButton?.SetActive(active);
        }
        
        // Controls
        
        private void Update() {
            if (!VideoIsReady)
                return;
            
            // While playing, the slider follows the player and the pending seek time is dropped,
            // so Time reads the player again.
            if (_progressionController != null && VideoPlayer.isPlaying) {
                _progressionController.ShowProgress(Time);
                _videoSeekTime = -1f;
            }

            // Any key, button or pointer movement shows the controls and restarts the 2 s
            // countdown. Otherwise the countdown runs down and hides the controls when it reaches
            // zero.
            if (Input.anyKey || PersistentSingleton<InputManager>.Instance.ButtonPressed()
                || PersistentSingleton<InputManager>.Instance.XAxisPixels != 0 || PersistentSingleton<InputManager>.Instance.YAxisPixels != 0) {
                ShowControls(true);
            } 
            else if (_lastActionTimer > 0) {
                _lastActionTimer -= UnityEngine.Time.deltaTime;
                if (_lastActionTimer <= 0)
                    ShowControls(false);
            }

            // Keyboard shortcuts are ignored while an input field has focus. Space flips the pause
            // toggle, and the arrows jump the same way as a double click on a screen half.
            if (!UIUtils.IsInputfieldFocused()) {
                if (Input.GetKeyDown(KeyCode.Space) && _pauseToggle.IsActive()) {
                    _pauseToggle.isOn = !_pauseToggle.isOn;
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow) && _jumpbackward.IsActive()) {
                    OnLeftScreenDoubleClick();
                }
                if (Input.GetKeyDown(KeyCode.RightArrow) && _jumpforward.IsActive()) {
                    OnRightScreenDoubleClick();
                }
            }
        }

        /// <summary>
        /// Slides the container to y 0, or down by its own height; the tween runs only when
        /// visibility changes, but the timer is always reset, to 2 s on show and 0 on hide.
        /// </summary>
        private void ShowControls(bool show, float duration = 0.2f) {
            _lastActionTimer = show ? DELAY_BEFORE_AUTOCLOSE : 0f;
            if (_controlsDisplayed != show) {
                Tweener
                    .Begin(_controlsContainer.gameObject, duration, true)
                    .AnchoredPositionY(show ? 0 : -_controlsContainer.sizeDelta.y);
            }

            _controlsDisplayed = show;
        }

        // Pause button
        private void OnTogglePause(bool value) {
            if (!VideoIsReady)
                return;
            
            // A toggle that is on means paused, so on pauses and off plays.
            if (value)
                Pause();
            else
                Play();
        }

        // Replay button
        private void OnClickReplay() {
            if (!VideoIsReady)
                return;
            
            _pauseToggle.isOn = false;

            // Rewinds both the audio source and the player to 0 before playing from the start.
            PausePlayers(true);
            Play();
        }

        /// <summary>
        /// Skips preparation: it uses a temporary 1280x720 texture, marks the player ready, hooks
        /// the loop point, plays, and lets ChangeVideoSize fix the texture size once the width is
        /// known.
        /// </summary>
        public void WebGLIOSPlay() {

            VideoPlayer.targetTexture = RenderTexture.GetTemporary(1280, 720);
            _videoImage.texture = VideoPlayer.targetTexture;
            VideoPlayer.loopPointReached += VideoPlayer_loopPointReached;
            VideoIsReady = true;
            Play();
            StartCoroutine(ChangeVideoSize());
        }

        /// <summary>
        /// Refreshes the slider's duration and position, shows the controls and fits the aspect
        /// ratio before starting playback.
        /// </summary>
        public void Play()
        {
            if (!VideoIsReady)
                return;

            if (_progressionController != null) {
                _progressionController.SetDuration(VideoPlayer.frameRate > 0 ? this.Duration : 0);
                _progressionController.ShowProgress(Time);
            }

            ShowControls(true);

            SetRatio();
            VideoPlayer.Play();

            StartCoroutine(DelayedShow());
        }

        /// <summary>
        /// Reveals the image only after playback passes 0.15 s, then fits the ratio again with the
        /// current texture.
        /// </summary>
        private IEnumerator DelayedShow() {
            yield return StartCoroutine(Routine_VideoShouldBeVisible());
            Show();
            SetRatio();
        }

        /// <summary>
        /// Ends once playback time reaches 0.15 s, or at once if there is no player.
        /// </summary>
        public IEnumerator Routine_VideoShouldBeVisible() {
            while (VideoPlayer != null && VideoPlayer.time < 0.15f) {
                yield return null;
            }
        }

        /// <summary>
        /// Slider edits set Time, which pauses and seeks.
        /// </summary>
        private void ProgressionController_OnProgressChanged(float progress) {
            this.Time = progress;
        }

        /// <summary>
        /// Whether playback was running before an edit or jump; it decides whether playback resumes
        /// after the seek.
        /// </summary>
        bool _lastEditState;
        /// <summary>
        /// True while the slider is being edited; seekCompleted does not resume until it clears.
        /// </summary>
        bool _controlEditing;

        /// <summary>
        /// Starting an edit remembers the play state and pauses. Ending it resumes only if playback
        /// was running and no seek is pending; otherwise seekCompleted resumes.
        /// </summary>
        private void ProgressionController_OnEditStateChanged(bool editing) {
            _controlEditing = editing;
            if (editing) {
                _lastEditState = IsPlaying;
                Pause();
            }
            else if (_lastEditState && !Seeking) {
                Play();
            }
        }

        /// <summary>
        /// Pauses, then sets the player time and records it in _videoSeekTime, so Time reports the
        /// target before the player catches up. Seeking shows the loading visual until
        /// seekCompleted.
        /// </summary>
        void Seek(float time) {
            Pause();
            VideoPlayer.time = (_videoSeekTime = time);
            Seeking = true;
        }

        /// <summary>
        /// Resumes only if playback was running before and no slider edit is still in progress.
        /// </summary>
        private void VideoPlayer_seekCompleted(VideoPlayer source) {
            if (_lastEditState && !_controlEditing) {
                Play();
            }

            Seeking = false;
        }
        
        // Jump buttons
        
        private void OnLeftScreenDoubleClick() {
            // The tapped half flashes at half opacity, then a one second tween hides it while the
            // jump runs.
            _leftScreenButton.GetOrAddComponent<CanvasGroup>().alpha = 0.5f;
            Tweener.Begin(_leftScreenButton.gameObject, 1f, true).Hidden();
            JumpBackward();
        }

        private void OnRightScreenDoubleClick() {
            _rightScreenButton.GetOrAddComponent<CanvasGroup>().alpha = 0.5f;
            Tweener.Begin(_rightScreenButton.gameObject, 1f, true).Hidden();
            JumpForward();
        }

        void JumpForward() {
            Jump(GetJumpSpeed());
        }

        void JumpBackward() {
            Jump(-GetJumpSpeed());
        }

        /// <summary>
        /// Ignored while a seek is pending, so rapid taps do not stack. In a long video, a forward
        /// jump at 30 s seeks to 40 s.
        /// </summary>
        void Jump(float value) {
            if (Seeking)
                return;
            
            _lastEditState = IsPlaying;
            Seek(Time + value);
        }

        /// <summary>
        /// Videos over 60 s jump by 10 s and others by 5 s; jump buttons are hidden under 20 s.
        /// </summary>
        private float GetJumpSpeed() {
            return Duration > 60 ? 10 : 5;
        }

        public void Pause() {
            if (!VideoIsReady)
                return;
            
            PausePlayers();
        }
        
        public void Stop() {
            if (!VideoIsReady)
                return;

            PausePlayers(true);
            VideoIsFinished();
        }

        /// <summary>
        /// Pauses both the AudioSource and the VideoPlayer; with resetTime it first rewinds both to
        /// 0, as Stop and replay need.
        /// </summary>
        private void PausePlayers(bool resetTime = false) {
            if (resetTime) {
                _audioSource.time = 0;
                VideoPlayer.time = 0;
            }
            _audioSource.Pause();
            VideoPlayer.Pause();
        }

        /// <summary>
        /// Raised at each loop point, so a looping video fires OnEndEvent on every cycle.
        /// </summary>
        void VideoPlayer_loopPointReached(VideoPlayer source) {
            VideoIsFinished();
        }

        // Set RawImage aspect ratio if _aspectRatioFitterActive is true
        private void SetRatio() {
            // FitInParent keeps the whole frame visible inside the image's parent, using the
            // texture's proportions.
            if (_aspectRatioFitterActive && _videoImage.texture != null) {
                var aspectRatioFitter = _videoImage.gameObject.GetOrAddComponent<AspectRatioFitter>();
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                aspectRatioFitter.SetAspectRatioFromTexture(_videoImage.texture);
            }
        }

        /// <summary>
        /// Enables the image and restores full opacity if a CanvasGroup exists; Hide instead adds
        /// one when missing and sets its alpha to 0.
        /// </summary>
        public void Show() {
            _videoImage.enabled = true;
            
            CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
            if(group != null)
                group.alpha = 1;
        }

        public void Hide() {
            gameObject.GetOrAddComponent<CanvasGroup>().alpha = 0;
        }

        /// <summary>
        /// Counts as visible only at an alpha of exactly 1; calling it adds a CanvasGroup when none
        /// exists.
        /// </summary>
        public bool IsVisible() {
            var group = gameObject?.GetOrAddComponent<CanvasGroup>();
            return group != null && group.alpha == 1;
        }
        
        private void VideoIsFinished() {
            OnEndEvent();
        }

        /// <summary>
        /// Stops playback, releases the render texture, unhooks the resolution handler and destroys
        /// this object, so the player cannot be used afterwards.
        /// </summary>
        public void Dispose() {
            if (VideoPlayer != null)
                VideoPlayer.Stop();
            if (VideoPlayer != null && VideoPlayer.targetTexture != null)
                VideoPlayer.targetTexture.Release();

            UnityPersistent.Instance.OnScreenResolutionChanged -= ResizeProgressPanel;
            Destroy(gameObject);

        }
    }
}
