// Stand-in for the Unity engine: AudioSource, AudioListener and AudioSettings; playback is timed, not heard.
namespace UnityEngine
{
    /// <summary>
    /// How a 3D sound fades with distance.
    /// </summary>
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    /// <summary>
    /// The audio clock.
    /// </summary>
    public static class AudioSettings
    {
        /// <summary>
        /// Seconds of the audio clock, which runs with the unscaled time of the frame loop.
        /// </summary>
        public static double dspTime
        {
            get { return Time.realtimeSinceStartup; }
        }
    }

    /// <summary>
    /// The ear of the scene.
    /// </summary>
    public class AudioListener : Behaviour
    {
        /// <summary>
        /// Master volume, 0 to 1.
        /// </summary>
        public static float volume { get; set; } = 1f;
    }

    /// <summary>
    /// Plays a clip. Nothing is heard: the position in the clip follows the audio clock from Play,
    /// and the source stops playing at the clip's end unless it loops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private double _startDspTime;
        private float _pausedTime;
        private float _pendingTime;
        private AudioClip _clip;

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (!ReferenceEquals(_clip, value))
                {
                    Stop();
                }
                _clip = value;
            }
        }

        public float volume { get; set; } = 1f;

        public bool mute { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public int priority { get; set; } = 128;

        public float spatialBlend { get; set; }

        public bool spatialize { get; set; }

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        /// <summary>
        /// True from Play until Stop, Pause or the end of a clip that does not loop.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || _clip == null)
                {
                    return false;
                }
                return loop || Elapsed() < _clip.length;
            }
        }

        /// <summary>
        /// Position in the clip, in seconds.
        /// </summary>
        public float time
        {
            get
            {
                if (!_playing)
                {
                    return _pendingTime;
                }
                if (_paused)
                {
                    return _pausedTime;
                }
                float length = _clip != null ? _clip.length : 0f;
                float elapsed = Elapsed();
                if (length <= 0f)
                {
                    return 0f;
                }
                return loop ? elapsed % length : Mathf.Min(elapsed, length);
            }
            set
            {
                if (!_playing)
                {
                    _pendingTime = value;
                }
                else if (_paused)
                {
                    _pausedTime = value;
                }
                else
                {
                    _startDspTime = AudioSettings.dspTime - value;
                }
            }
        }

        /// <summary>
        /// Starts the clip from the time set while stopped, or from its start.
        /// </summary>
        public void Play()
        {
            _playing = true;
            _paused = false;
            _startDspTime = AudioSettings.dspTime - _pendingTime;
            _pendingTime = 0f;
        }

        public void Pause()
        {
            if (!_playing || _paused)
            {
                return;
            }
            _pausedTime = time;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_playing || !_paused)
            {
                return;
            }
            _paused = false;
            _startDspTime = AudioSettings.dspTime - _pausedTime;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _pendingTime = 0f;
        }

        private float Elapsed()
        {
            return (float)(AudioSettings.dspTime - _startDspTime);
        }
    }
}
