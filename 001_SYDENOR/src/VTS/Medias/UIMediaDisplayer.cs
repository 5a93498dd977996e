/*
 * Shows one media element at a time in a RawImage: images (including animated GIFs), movies
 * through a child video player, sounds through an AudioSource, and fixed icons for PDFs. Load
 * increments a load id and starts Load_coroutine on the engine's runner. That coroutine loads the
 * preview or the full media and builds the player. It then ends with Clear to drop leftovers of
 * other types and caps the aspect ratio. An optional progression panel works both ways: Update
 * pushes playback time and the Stop state into it, and its state and progress events drive play,
 * pause, stop and seeking. SetPaused holds loads that are still running and pauses whatever is
 * playing.
 */
using ValneNix;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace SYDENOR.VTS.Medias
{
    [RequireComponent(typeof(RawImage))]
    public class UIMediaDisplayer : MonoBehaviour
    {
        /// <summary>
        /// Added to this GameObject on the first GIF display and reused after that; it is disabled
        /// rather than removed when other media replace it.
        /// </summary>
        AnimatedGifPlayer _animatedGifPlayer;
        UIVideoPlayer _uiVideoPlayer;
        /// <summary>
        /// Holds the player being replaced during Load_coroutine; Load disposes it if a newer load
        /// interrupts before it is cleared.
        /// </summary>
        UIVideoPlayer _previousVideoPlayer;
        /// <summary>
        /// Added to this GameObject the first time a sound is loaded, and reused for later sounds.
        /// </summary>
        AudioSource _audioSource;

        [SerializeField]
        UIProgressionPanel _progressionPanel;

        MediaManager _mediaManager;

        /// <summary>
        /// Handle from the engine runner for the running load, null when there is none; Load and
        /// Clear both reset it.
        /// </summary>
        Coroutine _loadCoroutine;
        /// <summary>
        /// Incremented by every Load; RunWhileCurrent compares its captured copy against this to
        /// end superseded loads.
        /// </summary>
        int _loadId;
        /// <summary>
        /// Aspect-fit flag from the last Load, also read by SetImage(Texture).
        /// </summary>
        bool _aspectFit;
        /// <summary>
        /// Upper limit on the displayed width/height ratio, applied at the end of a load when
        /// aspect fitting is on.
        /// </summary>
        float _maxRatio;
        /// <summary>
        /// Type of the media last fully loaded, or None; it is set only at the end of
        /// Load_coroutine or by Load for null media, so during a load it still names the previous
        /// media.
        /// </summary>
        EMediaType _currentType;
        /// <summary>
        /// While true, image, movie and sound loads wait in their loops before showing or playing;
        /// only SetPaused sets it.
        /// </summary>
        bool _paused;

        public RawImage RawImage { get; private set; }
        public UIProgressionPanel ProgressionPanel => _progressionPanel;
        /// <summary>
        /// Decides whether a loaded movie or sound starts playing by itself and whether the panel
        /// starts in Play; a sound also needs OnlyShowPreview to be false.
        /// </summary>
        public bool PlayWhenReady { get; set; } = true;

        public Color Color
        {
            get => RawImage.color;
            set => RawImage.color = value;
        }
        /// <summary>
        /// When true, movies show only their preview texture with no player, images use the preview
        /// instead of the full media, and sounds load but do not play.
        /// </summary>
        public bool OnlyShowPreview { get; set; }
        /// <summary>
        /// When true, the video image receives raycasts only if PlayWhenReady is false.
        /// </summary>
        public bool DeactivateVideoPlayerRaycast { get; set; }
        public MediaElement CurrentMedia { get; private set; }
        public bool IsEmpty => _currentType == EMediaType.None;
        public bool IsVideo => _currentType == EMediaType.Movie;
        public bool IsPlayable => _currentType == EMediaType.Movie || _currentType == EMediaType.Sound;
        /// <summary>
        /// Invoked from the video player's loopPointReached event, which each non-preview movie
        /// load subscribes to.
        /// </summary>
        public Action OnVideoEnd { get; set; }

        /// <summary>
        /// Caches the image and the manager, hides the panel until a movie or sound shows it, and
        /// subscribes to the panel's events for the component's lifetime.
        /// </summary>
        public void Awake()
        {
            RawImage = GetComponent<RawImage>();
            _mediaManager = MediaManager.Instance;
            if (_progressionPanel != null)
            {
                _progressionPanel.gameObject.SetActive(false);
                _progressionPanel.OnStateChanged += ProgressionPanel_OnStateChanged;
                _progressionPanel.OnProgressChanged += ProgressionPanel_OnProgressChanged;
            }
        }

        /// <summary>
        /// Starts loading a media and returns the coroutine, or null when media is null;
        /// executeOnLoad runs once loading ends, or at once for a null media.
        /// With aspectFit, a ratio (width over height) above maxRatio is limited to it.
        /// </summary>
        public Coroutine Load(MediaElement media, Action executeOnLoad = null, bool sound = true, bool loop = false, bool aspectFit = true, bool loadTextureIfNull = true, float volume = 0.8f, float maxRatio = float.MaxValue)
        {
            // Recorded first so that Clear can check whether the current media is a GIF; it is set
            // even if this load is later superseded.
            CurrentMedia = media;
            _maxRatio = maxRatio;

            // Covers calls made before Awake has run.
            if (RawImage == null)
            {
                RawImage = GetComponent<RawImage>();
            }
            _aspectFit = aspectFit;
            // Incrementing before launching makes any earlier RunWhileCurrent wrapper stop at its
            // next step, because its captured id no longer matches.
            _loadId++;
            if (_loadCoroutine != null)
            {
                StopCoroutine(_loadCoroutine);
                _loadCoroutine = null;
                // A player handed off by an interrupted load has not been disposed yet, so it is
                // released here.
                if (_previousVideoPlayer != null)
                {
                    _previousVideoPlayer.Dispose();
                    _previousVideoPlayer = null;
                }
            }

            // Null media with loadTextureIfNull blanks the image and forces a full Clear of video,
            // audio, GIF and panel; without the flag the old picture stays, but the type still
            // becomes None.
            if (media == null && loadTextureIfNull)
            {
                _currentType = EMediaType.None;
                RawImage.texture = EngineAssets.TransparentSprite.texture;
                Clear(true);
                if (_uiVideoPlayer != null)
                {
                    _uiVideoPlayer.Dispose();
                    _uiVideoPlayer = null;
                }
            }

            if (media != null)
            {
                // Runs on the engine's runner rather than this component, so the load keeps going
                // if this GameObject is deactivated; StopCoroutine here can only stop it if the
                // two are the same runner, so RunWhileCurrent ends it once a newer Load starts.
                _loadCoroutine = VTSEngine.LaunchCoroutine(RunWhileCurrent(Load_coroutine(media, executeOnLoad, sound, loop, volume), _loadId));
            }
            else
            {
                // The callback runs synchronously here, and the method returns null in this branch
                // because any earlier handle was cleared above.
                _currentType = EMediaType.None;
                executeOnLoad?.Invoke();
            }

            return _loadCoroutine;
        }

        /// <summary>
        /// Steps the wrapped routine only while no newer Load has happened; a yielded nested
        /// coroutine is awaited in full before the id is checked again. Example: load A captures id
        /// 1, then Load(B) sets the id to 2, so A's wrapper stops at its next resume and never
        /// applies A's texture.
        /// </summary>
        IEnumerator RunWhileCurrent(IEnumerator routine, int loadId)
        {
            while (loadId == _loadId && routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        /// <summary>
        /// Resets the panel, drops the previous video player, loads according to media type and
        /// waits out pauses. It then records the type, runs Clear for leftovers of other types,
        /// caps the ratio and calls executeOnLoad; types other than movie, image, sound and PDF get
        /// no texture.
        /// </summary>
        IEnumerator Load_coroutine(MediaElement mediaElement, Action executeOnLoad, bool sound, bool loop, float volume = 0.8f)
        {
            // The panel is reset to zero duration, zero progress and Stop before anything loads,
            // so stale time from the previous media does not show.
            if (_progressionPanel != null)
            {
                _progressionPanel.SetDuration(0);
                _progressionPanel.ShowProgress(0);
                _progressionPanel.State = UIProgressionPanel.EState.Stop;
            }

            // clean data before loading to avoid first image shown not reset;
            _previousVideoPlayer = _uiVideoPlayer;
            if (_previousVideoPlayer != null)
            {
                _previousVideoPlayer.Dispose();
                Destroy(_previousVideoPlayer.gameObject);
                _previousVideoPlayer = null;
            }

            switch (mediaElement.Type)
            {
                case EMediaType.Movie:
                    // A player is created up front only when full playback is wanted.
                    if (!OnlyShowPreview)
                    {
                        _uiVideoPlayer = UIVideoPlayer.Create();
                    }

                    yield return _mediaManager.LoadPreview(mediaElement);
                    yield return new WaitForEndOfFrame();

                    if (OnlyShowPreview)
                    {
                        RawImage.texture = mediaElement.preview;
                    }
                    else
                    {
                        _uiVideoPlayer.VideoImage.texture = mediaElement.preview;
                        // The container starts at 16:9; the final check in this coroutine may
                        // lower it to _maxRatio, using the player's Ratio through GetRatio.
                        RawImage.SetAspectRatio(16 / 9f);

                        if (DeactivateVideoPlayerRaycast)
                        {
                            // Example: with PlayWhenReady true the video image ignores clicks;
                            // with it false the image can receive them.
                            _uiVideoPlayer.VideoImage.raycastTarget = !PlayWhenReady;
                        }

                        // Making the player the first child draws it behind any other UI under
                        // this image.
                        RawImage.transform.AddChildNormalized(_uiVideoPlayer);
                        _uiVideoPlayer.transform.SetAsFirstSibling();

                        // The player is hidden until playback is ready; when PlayWhenReady is true
                        // the coroutine waits for Routine_VideoShouldBeVisible, and otherwise it
                        // does not wait for it.
                        _uiVideoPlayer.Hide();
                        // The requested volume is scaled by the element's own level; example: 0.8
                        // with an AudioVolume of 0.5 plays at 0.4.
                        PlayVideoParams paramsPlay = new PlayVideoParams
                        {
                            path = MediaManager.GetMediaFile(mediaElement.Path.Value),
                            playWhenReady = PlayWhenReady,
                            sound = mediaElement.VideoAudio.Value,
                            volume = volume * mediaElement.AudioVolume.Value,
                            loop = loop,
                            aspectRatioFitterActive = _aspectFit
                        };

                        _uiVideoPlayer.Init(paramsPlay);
                        if (PlayWhenReady)
                            yield return VTSEngine.LaunchCoroutine(_uiVideoPlayer.Routine_VideoShouldBeVisible());

                        // OnVideoEnd is read when the video ends, so assigning it after the load
                        // still takes effect.
                        AddVideoEndEvent(videoPlayer =>
                        {
                            OnVideoEnd?.Invoke();
                        });

                        _uiVideoPlayer.transform.localEulerAngles = Vector3.zero;

                        // The same short delay as in the sound case, then any pause is waited out
                        // before the panel appears.
                        yield return new WaitForSeconds(0.4f);
                        while (_paused)
                        {
                            yield return new WaitForEndOfFrame();
                        }

                        // The panel is shown whether or not the video plays, but it is switched to
                        // Play only when auto-playing; otherwise it stays in Stop from the reset
                        // above.
                        if (_progressionPanel != null)
                        {
                            _progressionPanel.gameObject.SetActive(true);
                            if (PlayWhenReady)
                            {
                                _progressionPanel.State = UIProgressionPanel.EState.Play;
                            }
                        }
                    }
                    break;

                case EMediaType.Image:

                    // Preview mode skips the full load, and the aspect ratio then follows the
                    // preview texture.
                    if (OnlyShowPreview)
                    {
                        yield return _mediaManager.LoadPreview(mediaElement);
                        RawImage.texture = mediaElement.preview;
                        if (_aspectFit)
                        {
                            RawImage.SetAspectRatioFromTexture();
                        }
                    }
                    else
                    {
                        // calling this coroutine, it will load the full media, not only the preview;
                        yield return VTSEngine.LaunchCoroutine(_mediaManager.LoadMedia_coroutine(mediaElement));
                        // A pause holds the finished load here, so the image appears only after
                        // unpausing.
                        while (_paused)
                        {
                            yield return new WaitForEndOfFrame();
                        }

                        // For a GIF this enables the GIF player, and its Width and Height then
                        // drive the ratio below instead of the RawImage texture.
                        SetImage(mediaElement);

                        if (_aspectFit)
                        {
                            if (RawImage)
                            {
                                if (_animatedGifPlayer != null && MediaManager.IsGif(mediaElement))
                                {
                                    RawImage.SetAspectRatio(_animatedGifPlayer.Width / (float)_animatedGifPlayer.Height);
                                }
                                else
                                {
                                    RawImage.SetAspectRatioFromTexture();
                                }
                            }
                        }
                    }
                    break;

                case EMediaType.Sound:

                    // The sound icon is shown even when sound is false; in that case no clip is
                    // loaded or played.
                    RawImage.texture = EngineAssets.DefaultSoundTexture;

                    if (_aspectFit)
                    {
                        RawImage.SetAspectRatioFromTexture();
                    }

                    if (sound)
                    {
                        yield return _mediaManager.LoadMedia(mediaElement);

                        // wait a short amount of time before playing the audio clip;
                        // we do that due to the progression panel state change event, and video sound start synchronization;
                        yield return new WaitForSeconds(0.4f);

                        // One AudioSource is reused across sound loads; playOnAwake is turned off
                        // so that only the explicit Play below starts it.
                        _audioSource = gameObject.GetOrAddComponent<AudioSource>();
                        _audioSource.playOnAwake = false;
                        _audioSource.clip = mediaElement.clip;
                        _audioSource.loop = loop;

                        // With a project, its GetSoundVolume decides the final level; without one,
                        // volume is scaled by the element's AudioVolume and 0.8, for example 0.8 *
                        // 0.5 * 0.8 = 0.32.
                        Project project = VTSEngine.Instance.Project;
                        if (project != null)
                        {
                            volume = project.GetSoundVolume(mediaElement, volume, loop);
                        }
                        else
                        {
                            volume = volume * mediaElement.AudioVolume.Value * 0.8f;
                        }

                        _audioSource.volume = volume;

                        while (_paused)
                        {
                            yield return new WaitForEndOfFrame();
                        }

                        // Preview mode never auto-plays sounds, even when PlayWhenReady is true.
                        var playWhenReady = !OnlyShowPreview && PlayWhenReady;

                        if (playWhenReady)
                        {
                            _audioSource.Play();
                        }
                        else
                        {
                            _audioSource.Stop();
                        }

                        // Skipped when no clip came back, so the panel keeps the zero duration set
                        // at the start.
                        if (_progressionPanel != null && _audioSource.clip != null)
                        {
                            _progressionPanel.gameObject.SetActive(true);
                            _progressionPanel.SetDuration(_audioSource.clip.length);
                            // When not auto-playing the panel is set to Pause rather than Stop,
                            // ready for a Play from its controls.
                            _progressionPanel.State = playWhenReady ? UIProgressionPanel.EState.Play : UIProgressionPanel.EState.Pause;
                        }
                    }
                    break;

                case EMediaType.PDF:

                    RawImage.texture = EngineAssets.DefaultPDFTexture;
                    break;

                default:
                    // Unknown types show nothing.
                    RawImage.texture = null;
                    break;
            }

            // The type is recorded only now, so during the load IsEmpty, IsVideo and the panel
            // handlers still reflect the previous media.
            _currentType = mediaElement.Type;
            // A non-forced Clear keeps what belongs to the new type and drops the rest, for
            // example stopping a leftover AudioSource after switching to an image; it also hides
            // the panel for types other than movie and sound and resets the coroutine handle.
            Clear();
            // Example: with _maxRatio 1.5 and a 1920x1080 image, GetRatio gives about 1.78, so the
            // image is set to 1.5.
            if (_aspectFit && GetRatio() > _maxRatio)
            {
                RawImage.SetAspectRatio(_maxRatio);
            }
            executeOnLoad?.Invoke();
        }

        /// <summary>
        /// Every frame while the panel is in Play, copies the player's progress into it and
        /// switches it to Stop once the sound or video is no longer playing; other panel states and
        /// media types are left alone.
        /// </summary>
        private void Update()
        {
            // this was added to show the proper progression panel state for sound / movie;
            // not all media type was added, to avoid side effect;
            if (_progressionPanel != null)
            {
                if (_progressionPanel.State == UIProgressionPanel.EState.Play)
                {
                    if (_currentType == EMediaType.Sound)
                    {
                        // A finished or paused clip reports isPlaying as false, so the panel drops
                        // to Stop.
                        if (_audioSource == null || _audioSource.isPlaying == false)
                        {
                            _progressionPanel.State = UIProgressionPanel.EState.Stop;
                            return;
                        }

                        _progressionPanel.ShowProgress(_audioSource.time);
                    }

                    if (_currentType == EMediaType.Movie)
                    {
                        if (_uiVideoPlayer != null)
                        {
                            if (_uiVideoPlayer.VideoPlayer == null || _uiVideoPlayer.IsPlaying == false)
                            {
                                _progressionPanel.State = UIProgressionPanel.EState.Stop;
                                return;
                            }

                            if (_uiVideoPlayer.VideoPlayer != null)
                            {
                                // Duration is recomputed every frame from frame count and frame
                                // rate; example: 1500 frames at 25 fps give 60 seconds, and a zero
                                // frame rate gives 0.
                                if (_uiVideoPlayer.VideoPlayer.frameRate > 0)
                                {
                                    _progressionPanel.SetDuration((float)_uiVideoPlayer.VideoPlayer.frameCount / (float)_uiVideoPlayer.VideoPlayer.frameRate);
                                }
                                else
                                {
                                    _progressionPanel.SetDuration(0);
                                }

                                _progressionPanel.ShowProgress(_uiVideoPlayer.Time);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes the panel's button states to whichever player matches the current type; with no
        /// matching player it does nothing.
        /// </summary>
        private void ProgressionPanel_OnStateChanged(UIProgressionPanel.EState state)
        {
            if (_currentType == EMediaType.Sound && _audioSource != null)
            {
                if (state == UIProgressionPanel.EState.Play)
                {
                    _audioSource.Play();
                }
                else if (state == UIProgressionPanel.EState.Pause)
                {
                    _audioSource.Pause();
                }
                else if (state == UIProgressionPanel.EState.Stop)
                {
                    _audioSource.Stop();
                }
            }
            else if (_currentType == EMediaType.Movie && _uiVideoPlayer != null)
            {
                if (state == UIProgressionPanel.EState.Play)
                {
                    _uiVideoPlayer.Play();
                }
                else if (state == UIProgressionPanel.EState.Pause)
                {
                    _uiVideoPlayer.Pause();
                }
                else if (state == UIProgressionPanel.EState.Stop)
                {
                    _uiVideoPlayer.Stop();
                }
            }
        }

        /// <summary>
        /// The value is applied as a playback time in seconds, the same unit that Update passes to
        /// ShowProgress.
        /// </summary>
        private void ProgressionPanel_OnProgressChanged(float progress)
        {
            if (_currentType == EMediaType.Sound && _audioSource != null)
            {
                _audioSource.time = progress;
            }
            else if (_currentType == EMediaType.Movie && _uiVideoPlayer != null)
            {
                _uiVideoPlayer.Time = progress;
            }
        }

        /// <summary>
        /// Returns width over height for what is shown: an enabled GIF player's size, otherwise the
        /// image texture (1 when there is none), or the video player's Ratio for a movie that has a
        /// player. A movie with no player is measured from its texture; sounds, PDFs and empty give
        /// 1. Example: an 800x600 texture gives 1.333.
        /// </summary>
        public float GetRatio()
        {
            if (_currentType == EMediaType.Image || (_currentType == EMediaType.Movie && _uiVideoPlayer == null))
            {
                if (_animatedGifPlayer != null && _animatedGifPlayer.enabled)
                {
                    return _animatedGifPlayer.Width / (float)_animatedGifPlayer.Height;
                }

                if (RawImage.texture == null)
                {
                    return 1;
                }

                return RawImage.texture.width / (float)RawImage.texture.height;
            }
            else if (_currentType == EMediaType.Movie)
            {
                return _uiVideoPlayer.Ratio;
            }

            return 1;
        }

        /// <summary>
        /// Returns 0 when there is no video player.
        /// </summary>
        public float GetVideoTime()
        {
            if (_uiVideoPlayer != null)
            {
                return _uiVideoPlayer.Time;
            }
            return 0;
        }

        public bool IsVideoPlaying()
        {
            return _uiVideoPlayer != null && _uiVideoPlayer.IsPlaying;
        }

        /// <summary>
        /// Assigns a texture directly without any media loading; _currentType and CurrentMedia do
        /// not change.
        /// </summary>
        public void SetImage(Texture texture)
        {
            if (RawImage == null)
            {
                RawImage = GetComponent<RawImage>();
                if (_aspectFit)
                {
                    RawImage.SetAspectRatioFromTexture();
                }
            }
            RawImage.texture = texture;
        }

        /// <summary>
        /// GIFs play from the element's raw bytes through the GIF player; other images need a
        /// Texture2D that is already loaded and are skipped otherwise, which leaves the old texture
        /// in place.
        /// </summary>
        public void SetImage(MediaElement mediaElement)
        {
            if (MediaManager.IsGif(mediaElement))
            {
                if (_animatedGifPlayer == null)
                {
                    _animatedGifPlayer = gameObject.GetOrAddComponent<AnimatedGifPlayer>();
                }

                _animatedGifPlayer.enabled = true;
                _animatedGifPlayer.Init(mediaElement.bytes);
                _animatedGifPlayer.Play();
            }
            else
            {
                var tex = mediaElement?.texture as Texture2D;

                if (RawImage == null || tex == null)
                {
                    return;
                }

                RawImage.texture = tex;
            }
        }

        /// <summary>
        /// Sets the speed at once when transitionTime is 0; otherwise tweens from the current speed
        /// over transitionTime. Does nothing without a video player.
        /// </summary>
        public void SetVideoSpeed(float speed, float transitionTime = 0)
        {
            if (_uiVideoPlayer != null)
            {
                bool fastTransition = false;
                if (transitionTime == 0 || fastTransition)
                {
                    _uiVideoPlayer.PlaybackSpeed = speed;
                }
                else
                {
                    Tweener.Begin(gameObject, transitionTime, true)
                        .AddInterpolator(
                            new FloatInterpolator(_uiVideoPlayer.PlaybackSpeed, speed, v => _uiVideoPlayer.PlaybackSpeed = v));
                }
            }

        }

        /// <summary>
        /// Also calls Play, so changing the loop flag resumes a paused or stopped video.
        /// </summary>
        public void SetVideoLoop(bool loop)
        {
            if (_uiVideoPlayer)
            {
                _uiVideoPlayer.Loop = loop;
                _uiVideoPlayer.Play();
            }
        }

        /// <summary>
        /// Applies the same level to the video player and the AudioSource when they exist, and a
        /// nonzero transitionTime tweens each from its current level; unlike Load, neither the
        /// element's AudioVolume nor the project volume is applied.
        /// </summary>
        public void SetVolume(float volume, float transitionTime = 0)
        {
            if (_uiVideoPlayer != null)
            {
                if (transitionTime == 0)
                {
                    _uiVideoPlayer.Volume = volume;
                }
                else
                {
                    Tweener.Begin(gameObject, transitionTime, true)
                        .AddInterpolator(
                            new FloatInterpolator(_uiVideoPlayer.Volume, volume, v => _uiVideoPlayer.Volume = v));
                }
            }

            if (_audioSource != null)
            {
                if (transitionTime == 0)
                {
                    _audioSource.volume = volume;
                }
                else
                {
                    Tweener.Begin(gameObject, transitionTime, true)
                        .AddInterpolator(
                            new FloatInterpolator(_audioSource.volume, volume, v => _audioSource.volume = v));
                }
            }
        }

        /// <summary>
        /// Needs _uiVideoPlayer and its VideoPlayer to exist, which only a non-preview movie load
        /// provides; neither is checked for null here.
        /// </summary>
        public void AddVideoEndEvent(VideoPlayer.EventHandler endEvent)
        {
            _uiVideoPlayer.VideoPlayer.loopPointReached += endEvent;
        }

        public void RemoveVideoEndEvent(VideoPlayer.EventHandler endEvent)
        {
            _uiVideoPlayer.VideoPlayer.loopPointReached -= endEvent;
        }

        /// <summary>
        /// Stores the flag for loads still running, which wait in their pause loops, and pauses or
        /// resumes the current sound, movie or GIF; unpausing calls Play even if the media was
        /// stopped before the pause.
        /// </summary>
        public void SetPaused(bool paused)
        {
            _paused = paused;

            if (_currentType == EMediaType.Sound && _audioSource != null)
            {
                if (paused)
                {
                    _audioSource.Pause();
                }
                else
                {
                    _audioSource.Play();
                }
            }
            else if (_currentType == EMediaType.Movie && _uiVideoPlayer != null)
            {
                if (paused)
                {
                    _uiVideoPlayer.Pause();
                }
                else
                {
                    _uiVideoPlayer.Play();
                }
            }
            else if (_currentType == EMediaType.Image && _animatedGifPlayer != null)
            {
                if (paused)
                {
                    _animatedGifPlayer.Pause();
                }
                else
                {
                    _animatedGifPlayer.Play();
                }
            }
        }

        /// <summary>
        /// Without force, keeps the parts that belong to _currentType and tears down the rest; with
        /// force it tears down everything. Example: after a sound load, the AudioSource keeps
        /// playing and the panel stays visible, while any video player is destroyed and a GIF
        /// player is disabled.
        /// </summary>
        public void Clear(bool force = false)
        {
            if (_loadCoroutine != null)
            {
                StopCoroutine(_loadCoroutine);
                _loadCoroutine = null;
            }

            if (RawImage != null)
            {
                // Image, sound and PDF textures are kept; movies and unknown types get the
                // transparent texture, which leaves the child video player as what is seen. In
                // preview mode the texture is kept unless forced.
                if (force || (!OnlyShowPreview && _currentType != EMediaType.Image && _currentType != EMediaType.Sound && _currentType != EMediaType.PDF))
                {
                    RawImage.texture = EngineAssets.TransparentSprite.texture;
                }
            }

            if (_animatedGifPlayer != null && _animatedGifPlayer.enabled)
            {
                // This checks CurrentMedia rather than _currentType, because a GIF and a still
                // image share the Image type.
                if (force || !MediaManager.IsGif(CurrentMedia))
                {
                    _animatedGifPlayer.enabled = false;
                    _animatedGifPlayer.Pause();
                }
            }

            if (_audioSource != null)
            {
                if (force || _currentType != EMediaType.Sound)
                {
                    _audioSource.Stop();
                }
            }

            if (_uiVideoPlayer != null)
            {
                // A movie keeps its player; any other type destroys it.
                if (force || _currentType != EMediaType.Movie)
                {
                    _uiVideoPlayer.Dispose();
                    Destroy(_uiVideoPlayer.gameObject);
                    _uiVideoPlayer = null;
                }
            }

            if (_progressionPanel != null)
            {
                if (force || (_currentType != EMediaType.Movie && _currentType != EMediaType.Sound))
                {
                    _progressionPanel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Affects only the video player; sound played through the AudioSource is not muted.
        /// </summary>
        public void Mute(bool value)
        {
            if (_uiVideoPlayer != null)
            {
                _uiVideoPlayer.Mute = value;
            }
        }
    }
}
