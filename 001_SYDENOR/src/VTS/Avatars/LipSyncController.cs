/*
 * Parses lip-sync text into timed frames of blendshape weights and plays them on an avatar's
 * blendshape controller in step with an audio source. ReadFileContent picks a parser from the
 * first line: a viseme version header, a YAML header, or otherwise the comma-separated Gen3
 * format. Each parser builds a LipsyncData of LipsyncFrames whose weights are clamped to 0..1.
 * PlayLipSync stops any running playback, rescales frame times to the clip duration, then starts a
 * coroutine that steps through the frames by audio or DSP time. While it plays, a mood level above
 * 1 is lowered to 1, and StopLipSync restores it afterwards; both methods use the controller and
 * audio source stored by Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class LipSyncController : MonoBehaviour
    {
          
        // 口パク リップシンク
        private int _actualMoodLevel = -1;
        /// <summary>
        /// Order matters: the parsers turn a value's position j into a viseme name by casting j or
        /// indexing GetNames, so reordering changes which blendshape each value drives.
        /// </summary>
        public enum OVRViseme
        {
            sil, // 0
            PP,  // 1
            FF,  // 2
            TH,  // 3
            DD,  // 4
            kk,  // 5
            CH,  // 6
            SS,  // 7
            nn,  // 8
            RR,  // 9
            aa,  // 10
            EE,  // 11
            ih,  // 12
            oh,  // 13
            ou   // 14
        }
        /// <summary>
        /// 15 with the enum above; ReadOVRSourceFile reads exactly this many value lines per frame.
        /// </summary>
        public static readonly int VisemeCount = Enum.GetNames(typeof(OVRViseme)).Length;
        
        /// <summary>
        /// Ordered frames plus the format they came from; playback assumes Frames is sorted by
        /// ascending Time.
        /// </summary>
        internal class LipsyncData
        {
            internal ELipsyncVersion Version { get; private set; }
            internal List<LipsyncFrame> Frames = new List<LipsyncFrame>();

            internal LipsyncData(ELipsyncVersion mode)
            {
                Version = mode;
            }

            internal void AddFrame(LipsyncFrame frame)
            {
                Frames.Add(frame);
            }

            /// <summary>
            /// Gen3 times are left as read; other formats store frame indices, which are scaled so
            /// the last frame lands MAX_PHONEME_TIME before the end. Example: times 1..4 with time
            /// 2.3 give factor 2.0/4, so 0.5, 1.0, 1.5, 2.0.
            /// </summary>
            internal void SetMaxTime(float time)
            {
                if (Version == ELipsyncVersion.Gen3)
                    return;

                double maxTime = Frames[Frames.Count - 1].Time;
                foreach (var frame in Frames)
                {
                    frame.Time = frame.Time / maxTime * (time - MAX_PHONEME_TIME);
                }
            }
        }

        static LipsyncData ReadFile(string file)
        {
            return ReadFileContent(File.ReadAllLines(file));
        }

        /// <summary>
        /// StringReader splits on both \n and \r\n, so either line ending yields the same lines.
        /// </summary>
        static LipsyncData ReadFileContent(string content)
        {
            var lines = new List<string>();
            using (var reader = new StringReader(content))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return ReadFileContent(lines.ToArray());
        }

        /// <summary>
        /// The header must read "#LipsyncVersion:" followed by the number of
        /// ELipsyncVersion.Visemes; another number, or no header, falls through to the Gen3 parser,
        /// and a non-numeric suffix makes int.Parse throw.
        /// </summary>
        static LipsyncData ReadFileContent(string[] lines)
        {
            if (lines.Length == 0)
            {
                Debug.LogError("Failed to read File");
                return null;
            }

            var firstLine = lines[0];
            if (firstLine.StartsWith("#LipsyncVersion:") && int.Parse(firstLine.Substring("#LipsyncVersion:".Length)) == (int)ELipsyncVersion.Visemes)
            {
                return ReadVisemeFile(lines);
            }
            else if (firstLine.StartsWith("%YAML"))
            {
                return ReadOVRSourceFile(lines);
            }
            else
            {
                return ReadGen3File(lines);
            }
        }

        /// <summary>
        /// Every line, the first included, is "name,seconds,fraction[,value]"; "aa,1,25,0.8" gives
        /// a frame at 1.25 driving aa at 0.8, and a missing value means "1". Lines with fewer than
        /// three fields throw.
        /// </summary>
        static LipsyncData ReadGen3File(string[] lines)
        {
            var lipdata = new LipsyncData(ELipsyncVersion.Gen3);
            foreach (var line in lines)
            {
                var args = line.Split(',');
                
                var frame = new LipsyncFrame(double.Parse(args[1] + "." + args[2]));
                string value = args.Length > 3 ? args[3] : "1";
                frame.Add(args[0], value);
                lipdata.AddFrame(frame);
            }
            return lipdata;
        }

        static LipsyncData ReadVisemeFile(string[] lines)
        {
            // Cuts the line into fixed-width chunks, so "050100000" becomes "050", "100", "000";
            // it returns null when the length is not a multiple of the width.
            string[] SplitString(string source, int charNumber)
            {
                if (source.Length % charNumber != 0)
                {
                    Debug.LogError("Fail Reading source file : length is not a multiple of " + charNumber);
                    Debug.LogError("Source : " + source + " (length: " +source.Length + ")");
                    return null;
                }

                var newArray = new List<string>();
                string next = source;
                while (next.Length > 0)
                {
                    var piece = next.Substring(0, charNumber);
                    next = next.Remove(0, charNumber);
                    newArray.Add(piece);
                }
                return newArray.ToArray();
            }

            var data = new LipsyncData(ELipsyncVersion.Visemes);
            for (int i = 1; i < lines.Length; i++)
            {
                var frame = new LipsyncFrame(i);
                var values = SplitString(lines[i], 3);
                for (int j = 0; j < values.Length; j++)
                {
                    // Chunk j drives viseme j, and "250" becomes "0.250", so this format tops out
                    // at 0.999.
                    frame.Add(((OVRViseme)j).ToString(), "0." + values[j]);
                }
                data.AddFrame(frame);
            }
        
            // add empty frame at the end if needed
            if (!data.Frames.GetLast().IsEmpty())
            {
                // Appends an all-zero frame so the track ends with the mouth closed.
                var emptyFrame = new LipsyncFrame(data.Frames.Count);
                foreach (var s in Enum.GetNames(typeof(OVRViseme)))
                {
                    emptyFrame.Add(s.ToString(), 0);
                }
                data.AddFrame(emptyFrame);
            }
            return data;
        }

        /// <summary>
        /// Scans YAML text for "- frameNumber:" entries, each followed by a "Visemes:" line and
        /// then one "- value" line per viseme. The local functions share lineIndex as a
        /// forward-only cursor.
        /// </summary>
        static LipsyncData ReadOVRSourceFile(string[] lines)
        {
            var data = new LipsyncData(ELipsyncVersion.Visemes);
            int lineIndex = 0;

            bool NextLine()
            {
                lineIndex++;
                return lineIndex < lines.Length;
            }

            // Checks the current line first, so a match already under the cursor does not advance
            // it; returns false at end of input.
            bool FindNext(string match)
            {
                while (!lines[lineIndex].Contains(match))
                {
                    if (!NextLine())
                    {
                        return false;
                    }
                }
                return true;
            }

            // Returns the number after the marker and leaves the cursor on the first value line
            // after "Visemes:"; -1 means no further complete frame, which ends the loop.
            int FindNextFrame()
            {
                string frameStart = "- frameNumber:";
                if (!FindNext(frameStart))
                    return -1;

                var line = lines[lineIndex];
                int frameNumberIndex = line.IndexOf(frameStart);
                frameNumberIndex += frameStart.Length;
                int fNumber = int.Parse(line.Substring(frameNumberIndex));

                if (!FindNext("Visemes:"))
                    return -1;

                if (!NextLine())
                    return -1;

                return fNumber;
            }

            var frameIndex = FindNextFrame();
            while (frameIndex >= 0)
            {
                var frame = new LipsyncFrame(frameIndex);
                for (int i = 0; i < VisemeCount; i++)
                {
                    var line = lines[lineIndex];

                    // Format hack
                    line = line.Replace("- 1", "- 0.999");
                    if (!line.Contains("."))
                        line += ".000";

                    var afterDashIndex = line.IndexOf("- 0.");
                    if (afterDashIndex < 0)
                    {
                        Debug.LogError("Error Reading File on line " + lineIndex);
                        return null;
                    }
                    // Moves past "- " so the index points at the leading 0; padding then extends
                    // short values, e.g. "- 0.5" becomes "0.500".
                    afterDashIndex += 2;
                    while (line.Length < afterDashIndex + 2 + 3)
                        line += "0";
                    // END Format hack

                    frame.Add(Enum.GetNames(typeof(OVRViseme))[i], line.Substring(afterDashIndex));

                    // Each value, the last of the frame included, needs a following line; if the
                    // file ends right after a frame's last value, the whole parse returns null.
                    if (!NextLine()) // prepare to read next value
                    {
                        Debug.LogError("Error : Reached End of File");
                        return null;
                    }
                }
                data.AddFrame(frame);
                frameIndex = FindNextFrame();
            }
            return data;
        }

        internal class LipsyncFrame
        {
            internal List<LipsyncKeyValue> Values { get; private set; }
            internal double Time;
            internal LipsyncFrame(double time)
            {
                Time = time;
                Values = new List<LipsyncKeyValue>();
            }
            internal void Add(string key, float value)
            {
                Values.Add(new LipsyncKeyValue(key, value));
            }
            internal void Add(string key, string value)
            {
                Values.Add(new LipsyncKeyValue(key, value));
            }

            /// <summary>
            /// True when every weight is zero, and also when the frame has no values.
            /// </summary>
            public bool IsEmpty()
            {
                foreach (var lipsync in Values)
                {
                    if (lipsync.Value != 0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// One blendshape name and weight, clamped to 0..1 in both constructors, so 1.7 becomes 1
        /// and -0.2 becomes 0.
        /// </summary>
        internal class LipsyncKeyValue
        {
            internal string BlendshapeName { get; private set; }
            internal float Value { get; private set; }

            internal LipsyncKeyValue(string key, float value)
            {
                BlendshapeName = key;
                Value = Math.Max(Math.Min(value, 1f), 0f);
            }

            internal LipsyncKeyValue(string key, string value)
            {
                BlendshapeName = key;
                try
                {
                    Value = float.Parse(value);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message + " : " + value);
                }
                Value = Math.Max(Math.Min(Value, 1f), 0f);
            }
        }

        BlendshapesController _manager;
        AudioSource _audioPlayer;
        Coroutine _lipSyncProcessCoroutine;
        /// <summary>
        /// Upper bound on a Gen3 blend time and the tail SetMaxTime leaves at the end of non-Gen3
        /// tracks.
        /// </summary>
        const float MAX_PHONEME_TIME = 0.3f;
        /// <summary>
        /// Lower bound on a Gen3 blend time and the duration of the final phoneme reset.
        /// </summary>
        const float MIN_PHONEME_TIME = 0.065f;
        /// <summary>
        /// Gain applied in PlayFrame to weights below 1.
        /// </summary>
        const float SMOOTH = 1.4f;

        public void Init(BlendshapesController blendShapesManager, AudioSource audioPlayer)
        {
            _manager = blendShapesManager;
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Stopping first restores any mood lowered by a previous run before the new coroutine
        /// saves the level again. The coroutine is started before Play, so with syncAudio it sees
        /// time 0 and waits.
        /// </summary>
        public void PlayLipSync(string lipdata, float duration, bool syncAudio = true)
        {
            StopLipSync();
            var data = ReadFileContent(lipdata);
            data.SetMaxTime(duration);
            _lipSyncProcessCoroutine = StartCoroutine(PlayLipSyncCoroutine(data, duration, syncAudio));
            _audioPlayer.Play();
        }

        IEnumerator PlayLipSyncCoroutine(LipsyncData data, float duration, bool syncAudio)
        {
            // With syncAudio off, the wait is skipped and timing uses DSP time from here.
            while (_audioPlayer.time <= 0 & syncAudio)
                yield return null;

            _actualMoodLevel = _manager.CurrentMoodLevel;
            // Speaking forces a mood level above 1 down to 1 over 0.5; levels of 0 or 1 are left
            // alone and marked as nothing to restore.
            if (_actualMoodLevel > 1)
            {
                _manager.SetMood(_manager.CurrentMood, 1, 0.5f);
            }
            else
            {
                _actualMoodLevel = -1; //set actual mood level below neutral
            }

            var startTime = AudioSettings.dspTime;
            var currentTime = syncAudio ? _audioPlayer.time : AudioSettings.dspTime - startTime;
            int frameID = 0;
            while (currentTime < duration && frameID < data.Frames.Count)
            {
                // Jumps over frames whose successor is already due, so after a slow update only
                // the latest due frame plays rather than each missed one.
                while (frameID + 1 < data.Frames.Count && data.Frames[frameID + 1].Time <= currentTime)
                    frameID++;

                var frame = data.Frames[frameID];
                // frameID advances after playing, so each frame plays once. Example: times 0.5,
                // 1.0, 1.5 at currentTime 1.2 play the 1.0 frame and then wait for 1.5.
                if (frame.Time <= currentTime)
                {
                    float nextPhonemeTime = 0;
                    // A Gen3 blend lasts until the next frame, clamped: a gap of 0.1 stays 0.1 and
                    // 0.02 becomes 0.065. Other formats pass 0.
                    if (data.Version == ELipsyncVersion.Gen3)
                        nextPhonemeTime = Mathf.Clamp((float) ((frameID + 1 < data.Frames.Count ? data.Frames[frameID + 1].Time : MAX_PHONEME_TIME) - frame.Time), MIN_PHONEME_TIME, MAX_PHONEME_TIME);

                    PlayFrame(frame, nextPhonemeTime);                
                    frameID++;
                }

                currentTime = syncAudio ? _audioPlayer.time : AudioSettings.dspTime - startTime;
                yield return null;
            }
            _manager.ResetPhonemes(MIN_PHONEME_TIME);
            StopLipSync();
        }

        /// <summary>
        /// Clears the previous phonemes before adding the new weights. A weight below 1 is
        /// multiplied by 1.4 and capped, so 0.5 becomes 0.7 and 0.8 becomes 1.0.
        /// </summary>
        void PlayFrame(LipsyncFrame frame, float duration)
        {
            _manager.ResetPhonemes(duration);
            foreach (var keyValue in frame.Values)
            {
                var currentValue = (float)keyValue.Value;

                if (currentValue != 1)
                    currentValue = Mathf.Clamp01(currentValue * SMOOTH);

                _manager.AddOffset(keyValue.BlendshapeName, currentValue, duration);
            }
        }

        /// <summary>
        /// instantReset clears phonemes with zero duration; otherwise blendshapes stay where they
        /// are. The coroutine also calls this when it ends.
        /// </summary>
        public void StopLipSync(bool instantReset = false)
        {
            if (instantReset) _manager.ResetPhonemes(0f);

            ResetMoodLevelIfNeeded();
            this.StopCoroutineIfNotNull(ref _lipSyncProcessCoroutine);
        }

        void ResetMoodLevelIfNeeded()
        {
            if (_actualMoodLevel >= 0)
            {
                _manager.SetMood(_manager.CurrentMood, _actualMoodLevel, 0.5f);
            }
            _actualMoodLevel = -1; // reset
        }
    }
}
