// Stand-in for the Unity engine: AudioClip, a sound's length and state read from its file header.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Format of a sound file; UNKNOWN lets the loader tell it from the data.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0
    }

    /// <summary>
    /// How far a clip's sample data is loaded.
    /// </summary>
    public enum AudioDataLoadState
    {
        Unloaded,
        Loaded,
        Failed
    }

    /// <summary>
    /// A sound. The stand-in plays nothing: it keeps the length read from a WAV, Ogg (Vorbis or
    /// Opus) or MP3 file.
    /// </summary>
    public class AudioClip : Object
    {
        private static readonly int[][] Mpeg1Bitrates =
        {
            new[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 }
        };

        private static readonly int[][] Mpeg2Bitrates =
        {
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }
        };

        private static readonly int[] Mpeg1SampleRates = { 44100, 48000, 32000 };

        private AudioClip()
        {
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length
        {
            get { return frequency > 0 ? samples / (float)frequency : 0f; }
        }

        /// <summary>
        /// Sample frames per channel.
        /// </summary>
        internal int samples { get; private set; }

        /// <summary>
        /// Sample rate in Hz.
        /// </summary>
        internal int frequency { get; private set; }

        public AudioDataLoadState loadState { get; private set; }

        /// <summary>
        /// Loads the sample data; the clip's data is already held, so it is loaded at once.
        /// </summary>
        public bool LoadAudioData()
        {
            // This stub always returns true and sets Loaded at once. Unity's LoadAudioData returns
            // false when loading fails.
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        /// <summary>
        /// Reads a sound file's header; null when the data is no WAV, Ogg or MP3 sound.
        /// </summary>
        internal static AudioClip FromFileData(string name, byte[] data, AudioType audioType)
        {
            if (data == null || data.Length < 12)
            {
                return null;
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            bool read = ReadWave(data, clip) || ReadOgg(data, clip) || ReadMpeg(data, clip);
            if (!read)
            {
                return null;
            }
            clip.loadState = AudioDataLoadState.Loaded;
            return clip;
        }

        private static bool ReadWave(byte[] data, AudioClip clip)
        {
            if (Ascii(data, 0, 4) != "RIFF" || Ascii(data, 8, 4) != "WAVE")
            {
                return false;
            }
            int blockAlign = 0;
            int position = 12;
            while (position + 8 <= data.Length)
            {
                string chunk = Ascii(data, position, 4);
                int size = BitConverter.ToInt32(data, position + 4);
                if (size < 0)
                {
                    return false;
                }
                if (chunk == "fmt " && position + 20 <= data.Length)
                {
                    clip.frequency = BitConverter.ToInt32(data, position + 12);
                    blockAlign = BitConverter.ToInt16(data, position + 20);
                }
                else if (chunk == "data" && blockAlign > 0)
                {
                    long available = Math.Min((uint)size, data.Length - position - 8);
                    clip.samples = (int)(available / blockAlign);
                    return true;
                }
                position += 8 + size + (size & 1);
            }
            return false;
        }

        private static bool ReadOgg(byte[] data, AudioClip clip)
        {
            if (Ascii(data, 0, 4) != "OggS")
            {
                return false;
            }
            int vorbis = IndexOf(data, "\u0001vorbis", 0);
            int opus = IndexOf(data, "OpusHead", 0);
            int preSkip = 0;
            if (vorbis >= 0 && vorbis + 16 <= data.Length)
            {
                clip.frequency = BitConverter.ToInt32(data, vorbis + 12);
            }
            else if (opus >= 0 && opus + 12 <= data.Length)
            {
                preSkip = BitConverter.ToUInt16(data, opus + 10);
                // Opus granule positions always count at 48 kHz.
                clip.frequency = 48000;
            }
            else
            {
                return false;
            }
            for (int i = data.Length - 14; i >= 0; i--)
            {
                if (data[i] == 'O' && data[i + 1] == 'g' && data[i + 2] == 'g' && data[i + 3] == 'S')
                {
                    long granule = BitConverter.ToInt64(data, i + 6);
                    clip.samples = (int)Math.Max(0, granule - preSkip);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the MPEG audio frames, adding up their samples.
        /// </summary>
        private static bool ReadMpeg(byte[] data, AudioClip clip)
        {
            int position = 0;
            if (Ascii(data, 0, 3) == "ID3" && data.Length > 10)
            {
                int tagSize = (data[6] << 21) | (data[7] << 14) | (data[8] << 7) | data[9];
                position = 10 + tagSize + ((data[5] & 0x10) != 0 ? 10 : 0);
            }
            long totalSamples = 0;
            int frames = 0;
            while (position + 4 <= data.Length)
            {
                if (data[position] != 0xFF || (data[position + 1] & 0xE0) != 0xE0)
                {
                    if (frames > 0)
                    {
                        break;
                    }
                    position++;
                    continue;
                }
                int version = (data[position + 1] >> 3) & 3;
                int layer = (data[position + 1] >> 1) & 3;
                int bitrateIndex = data[position + 2] >> 4;
                int rateIndex = (data[position + 2] >> 2) & 3;
                int padding = (data[position + 2] >> 1) & 1;
                if (version == 1 || layer == 0 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
                {
                    if (frames > 0)
                    {
                        break;
                    }
                    position++;
                    continue;
                }
                bool mpeg1 = version == 3;
                int layerNumber = 4 - layer;
                int bitrate = (mpeg1 ? Mpeg1Bitrates : Mpeg2Bitrates)[layerNumber - 1][bitrateIndex] * 1000;
                int sampleRate = Mpeg1SampleRates[rateIndex] / (mpeg1 ? 1 : (version == 2 ? 2 : 4));
                int frameSamples = layerNumber == 1 ? 384 : (layerNumber == 3 && !mpeg1 ? 576 : 1152);
                int frameLength = layerNumber == 1
                    ? (12 * bitrate / sampleRate + padding) * 4
                    : frameSamples / 8 * bitrate / sampleRate + padding;
                if (frameLength <= 0)
                {
                    break;
                }
                clip.frequency = sampleRate;
                totalSamples += frameSamples;
                frames++;
                position += frameLength;
            }
            // One lone sync word may be chance; a sound has at least two frames in a row.
            if (frames < 2)
            {
                return false;
            }
            clip.samples = (int)totalSamples;
            return true;
        }

        private static string Ascii(byte[] data, int offset, int count)
        {
            if (offset + count > data.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(data, offset, count);
        }

        private static int IndexOf(byte[] data, string marker, int start)
        {
            byte[] pattern = Encoding.ASCII.GetBytes(marker);
            int end = Math.Min(data.Length - pattern.Length, 64 * 1024);
            for (int i = start; i <= end; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
