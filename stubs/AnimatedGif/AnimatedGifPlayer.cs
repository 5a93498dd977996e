// Stand-in for the animated GIF player asset: reads the GIF's size, holds the play state.
using UnityEngine;

namespace ValneNix
{
    /// <summary>
    /// Plays an animated GIF given as bytes on the object it is added to.
    /// </summary>
    public class AnimatedGifPlayer : MonoBehaviour
    {
        private byte[] _bytes;
        private bool _isPlaying;

        /// <summary>
        /// Width in pixels of the loaded GIF (logical screen width), 0 before Init.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height in pixels of the loaded GIF (logical screen height), 0 before Init.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// When true, the animation runs on unscaled time (keeps playing while the game is paused).
        /// </summary>
        public bool OverrideTimeScale { get; set; }

        /// <summary>
        /// Loads the GIF from its file bytes and reads its size from the header; playback is stopped.
        /// Bytes that are not a GIF are refused with an error log: nothing is loaded and the size is 0.
        /// </summary>
        public void Init(byte[] bytes)
        {
            _isPlaying = false;
            if (bytes == null || bytes.Length < 10 || bytes[0] != 'G' || bytes[1] != 'I' || bytes[2] != 'F')
            {
                Debug.LogError("AnimatedGifPlayer: not a GIF file");
                _bytes = null;
                Width = 0;
                Height = 0;
                return;
            }
            _bytes = bytes;
            Width = bytes[6] | (bytes[7] << 8);
            Height = bytes[8] | (bytes[9] << 8);
        }

        /// <summary>
        /// Starts or resumes the animation of the loaded GIF.
        /// </summary>
        public void Play()
        {
            _isPlaying = _bytes != null;
        }

        /// <summary>
        /// Pauses the animation on its current frame.
        /// </summary>
        public void Pause()
        {
            _isPlaying = false;
        }
    }
}
