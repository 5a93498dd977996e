// Stand-in for the Unity engine: UnityEngine.Video.VideoPlayer, timed playback of a video's length read from its file.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    /// <summary>
    /// Where the video comes from.
    /// </summary>
    public enum VideoSource
    {
        Url
    }

    /// <summary>
    /// Where the frames go.
    /// </summary>
    public enum VideoRenderMode
    {
        APIOnly
    }

    /// <summary>
    /// Where the sound goes.
    /// </summary>
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct
    }

    /// <summary>
    /// Plays a video. Nothing is decoded: Prepare reads the size, frame count and frame rate from
    /// an MP4/MOV file's header, and the position follows the unscaled clock from Play at the
    /// playback speed. prepareCompleted is raised from Prepare; seekCompleted in the frame after
    /// the seek and loopPointReached at the end, both from Tick. Tick runs each frame, while
    /// playing or seeking, in a coroutine of the nearest MonoBehaviour at or above the player (the
    /// object that drives it), and at each read of the position or playing state.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private int _seekFrame = -1;
        private MonoBehaviour _tickHost;
        private bool _ticking;
        private int _lastTickFrame;

        private bool _playing;
        private double _startClock;
        private double _pausedTime;
        private float _playbackSpeed = 1f;

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event EventHandler seekCompleted;

        public VideoSource source { get; set; }

        public string url { get; set; }

        public VideoRenderMode renderMode { get; set; }

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public RenderTexture targetTexture { get; set; }

        public bool waitForFirstFrame { get; set; } = true;

        public bool isLooping { get; set; }

        public bool isPrepared { get; private set; }

        public bool canSetPlaybackSpeed
        {
            get { return true; }
        }

        /// <summary>
        /// The frame shown, sized as the video; null until prepared.
        /// </summary>
        public Texture texture { get; private set; }

        public uint width { get; private set; }

        public uint height { get; private set; }

        public ulong frameCount { get; private set; }

        public float frameRate { get; private set; }

        public float playbackSpeed
        {
            get { return _playbackSpeed; }
            set
            {
                double current = time;
                _playbackSpeed = value;
                SetPosition(current);
            }
        }

        /// <summary>
        /// True from Play until Pause, Stop or the end of a video that does not loop.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                Tick();
                return _playing;
            }
        }

        /// <summary>
        /// Position in seconds. Setting it seeks and raises seekCompleted.
        /// </summary>
        public double time
        {
            get
            {
                Tick();
                if (!_playing)
                {
                    return _pausedTime;
                }
                double position = (Clock() - _startClock) * _playbackSpeed;
                double length = Length();
                return isLooping && length > 0 ? position % length : position;
            }
            set
            {
                SetPosition(value);
                _seekFrame = Time.frameCount;
                StartTicking();
            }
        }

        /// <summary>
        /// Reads the video's header and raises prepareCompleted, or logs an error when the file
        /// cannot be read.
        /// </summary>
        public void Prepare()
        {
            if (isPrepared)
            {
                prepareCompleted?.Invoke(this);
                return;
            }
            string error = ReadHeader();
            if (error != null)
            {
                Debug.LogError(error);
                return;
            }
            isPrepared = true;
            texture = new RenderTexture((int)width, (int)height, 0);
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
                if (!isPrepared)
                {
                    return;
                }
            }
            if (_playing)
            {
                return;
            }
            double length = Length();
            if (length > 0 && _pausedTime >= length)
            {
                _pausedTime = 0;
            }
            _playing = true;
            SetPosition(_pausedTime);
            StartTicking();
        }

        public void Pause()
        {
            if (!_playing)
            {
                return;
            }
            _pausedTime = time;
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _pausedTime = 0;
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }

        private void SetPosition(double position)
        {
            position = Math.Max(0, position);
            if (_playing)
            {
                _startClock = Clock() - position / (_playbackSpeed > 0f ? _playbackSpeed : 1f);
            }
            else
            {
                _pausedTime = position;
            }
        }

        /// <summary>
        /// Starts the per-frame Tick on the nearest active MonoBehaviour, unless it runs already.
        /// </summary>
        private void StartTicking()
        {
            MonoBehaviour host = GetComponentInParent<MonoBehaviour>();
            if (host == null || !host.isActiveAndEnabled)
            {
                return;
            }
            // A running Tick has ticked in this frame or the last; one stopped with its host is restarted.
            if (_ticking && ReferenceEquals(host, _tickHost) && Time.frameCount - _lastTickFrame <= 1)
            {
                return;
            }
            _tickHost = host;
            _ticking = true;
            _lastTickFrame = Time.frameCount;
            host.StartCoroutine(TickEachFrame());
        }

        private System.Collections.IEnumerator TickEachFrame()
        {
            while (this != null && (_playing || _seekFrame >= 0))
            {
                yield return null;
                _lastTickFrame = Time.frameCount;
                Tick();
            }
            _ticking = false;
        }

        /// <summary>
        /// Raises seekCompleted once a frame passed since the seek, and loopPointReached at the end.
        /// </summary>
        private void Tick()
        {
            if (_seekFrame >= 0 && Time.frameCount > _seekFrame)
            {
                _seekFrame = -1;
                seekCompleted?.Invoke(this);
            }
            CheckEnd();
        }

        /// <summary>
        /// At the end of the video: raises loopPointReached, then goes on from the start when
        /// looping or stops at the end.
        /// </summary>
        private void CheckEnd()
        {
            double length = Length();
            if (!_playing || length <= 0)
            {
                return;
            }
            double position = (Clock() - _startClock) * _playbackSpeed;
            if (position < length)
            {
                return;
            }
            if (isLooping)
            {
                // Once per pass: the clock start moves on by one length.
                _startClock += length / (_playbackSpeed > 0f ? _playbackSpeed : 1f);
            }
            else
            {
                _playing = false;
                _pausedTime = length;
            }
            loopPointReached?.Invoke(this);
        }

        private double Length()
        {
            return frameRate > 0f ? frameCount / frameRate : 0;
        }

        private static double Clock()
        {
            return Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Reads size, frame count and frame rate; returns why it could not, or null.
        /// </summary>
        private string ReadHeader()
        {
            if (string.IsNullOrEmpty(url))
            {
                return "No video URL";
            }
            string path = url;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(new Uri(path).LocalPath);
            }
            else if (path.Contains("://"))
            {
                // A remote video is streamed: its header is not read, its size stays unknown.
                return null;
            }
            if (!File.Exists(path))
            {
                return "Cannot read file " + path;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                Mp4Track track = new Mp4Track();
                ReadBoxes(stream, 0, stream.Length, track);
                if (track.Found)
                {
                    width = track.Width;
                    height = track.Height;
                    frameCount = track.SampleCount;
                    double seconds = track.TimeScale > 0 ? track.Duration / (double)track.TimeScale : 0;
                    frameRate = seconds > 0 ? (float)(track.SampleCount / seconds) : 0f;
                }
            }
            return null;
        }

        /// <summary>
        /// What is read of the first video track of an MP4/MOV file.
        /// </summary>
        private sealed class Mp4Track
        {
            public bool Found;
            public bool InVideoTrack;
            public uint Width;
            public uint Height;
            public uint TimeScale;
            public ulong Duration;
            public ulong SampleCount;
            public uint PendingWidth;
            public uint PendingHeight;
            public uint PendingTimeScale;
            public ulong PendingDuration;
        }

        /// <summary>
        /// Walks the ISO base media boxes between start and end: moov/trak/mdia/minf/stbl, reading
        /// tkhd (size), mdhd (time scale and duration), hdlr (track kind) and stsz (sample count).
        /// </summary>
        private static void ReadBoxes(Stream stream, long start, long end, Mp4Track track)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true);
            long position = start;
            while (position + 8 <= end && !track.Found)
            {
                stream.Position = position;
                long size = ReadUInt32(reader);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                long header = 8;
                if (size == 1)
                {
                    size = (long)ReadUInt64(reader);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }
                if (size < header)
                {
                    return;
                }
                long content = position + header;
                switch (type)
                {
                    case "moov":
                    case "mdia":
                    case "minf":
                    case "stbl":
                        ReadBoxes(stream, content, position + size, track);
                        break;
                    case "trak":
                        track.InVideoTrack = false;
                        ReadBoxes(stream, content, position + size, track);
                        break;
                    case "tkhd":
                        int tkhdVersion = reader.ReadByte();
                        stream.Position = content + (tkhdVersion == 1 ? 88 : 76);
                        track.PendingWidth = ReadUInt32(reader) >> 16;
                        track.PendingHeight = ReadUInt32(reader) >> 16;
                        break;
                    case "mdhd":
                        int mdhdVersion = reader.ReadByte();
                        stream.Position = content + (mdhdVersion == 1 ? 20 : 12);
                        track.PendingTimeScale = ReadUInt32(reader);
                        track.PendingDuration = mdhdVersion == 1 ? ReadUInt64(reader) : ReadUInt32(reader);
                        break;
                    case "hdlr":
                        stream.Position = content + 8;
                        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) == "vide")
                        {
                            track.InVideoTrack = true;
                            track.Width = track.PendingWidth;
                            track.Height = track.PendingHeight;
                            track.TimeScale = track.PendingTimeScale;
                            track.Duration = track.PendingDuration;
                        }
                        break;
                    case "stsz":
                        if (track.InVideoTrack)
                        {
                            stream.Position = content + 8;
                            track.SampleCount = ReadUInt32(reader);
                            track.Found = true;
                        }
                        break;
                }
                position += size;
            }
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            return bytes.Length < 4 ? 0 : (uint)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
        }

        private static ulong ReadUInt64(BinaryReader reader)
        {
            return ((ulong)ReadUInt32(reader) << 32) | ReadUInt32(reader);
        }
    }
}
