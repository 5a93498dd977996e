using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace SYDENOR.ProcessManagement
{
    /*
     * The process info is the main class that we provide to a Thread Process to manipulate its process information
     * such as the overall name, the progress (global progress + sub-progresses in the current process), the message
     * and sub-message that we want to display when running the process, etc.
     */
    public class ProcessInfo
    {
        public string Name { get; private set; }
        public float Progress { get; private set; }
        /// <summary>
        /// Progress of the innermost interval, expressed in that interval's own 0-1 range.
        /// </summary>
        public float RelativeProgress => _progressIntervals.Last.Value.progress; 
        public string Message { get; set; }
        public string SubMessage { get; set; }
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public bool Cancellable { get; set; }
        public bool Canceled { get; set; }
        public bool Success => Finished && !Canceled && !HasError;
        public bool Running { get; set; }
        public bool Finished { get; private set; }
        public bool DisplayProgress { get; set; }
        public bool DisplaySpinner { get; set; }

        private LinkedList<ProgressInterval> _progressIntervals = new LinkedList<ProgressInterval>();
        private UIProcessStateDisplayer _uiHandler;

        public ProcessInfo(string name = null)
        {
            Name = name;
            Cancellable = true;
            DisplayProgress = true;
            DisplaySpinner = true;
            // The root interval covers 0-1 and is never removed, so RelativeProgress always has an
            // interval to read.
            _progressIntervals.AddLast(new ProgressInterval(0f, 1f));
        }

        public void SetMessage(string localizationKey)
        {
            Message = Loc.Get(localizationKey);
        }

        public void SetSubMessage(string localizationKey)
        {
            SubMessage = Loc.Get(localizationKey);
        }
        
        /*
         * Starts a sub-interval covering the given length from the current relative progress
         */
        public void StartProgressInterval(float length)
        {
            // Length is measured inside the current interval: at 0.2, a length of 0.3 opens a
            // child spanning 0.2 to 0.5.
            StartProgressIntervalTarget(RelativeProgress + length);
        }
        
        /*
         * Starts a sub-interval from the current relative progress up to the targeted value
         */
        public void StartProgressIntervalTarget(float target)
        {
            _progressIntervals.AddLast(new ProgressInterval(RelativeProgress, target));
        }
        
        /*
         * Ends the progress interval for the current section and adjust the overall progress accordingly
         */
        public void EndProgressInterval()
        {
            if (_progressIntervals.Count > 1)
            {
                // When an interval closes, the parent's progress jumps to the end of the closed
                // interval. The root interval is never popped.
                var target = _progressIntervals.Last.Value.max;
                _progressIntervals.RemoveLast();
                if (!Canceled)
                {
                    SetProgress(target);
                }
            }
        }
        
        /// <summary>
        /// Maps progress inside the innermost interval to overall progress. Example: a child 0.5-1
        /// inside the root, then 0.5 maps to 0.5 + 0.5*0.5 = 0.75.
        /// </summary>
        public void SetProgress(float progress)
        {
            var relPro = 0f;
            var mul = 1f;
            foreach (var progressInterval in _progressIntervals)
            {
                var last = relPro + mul * progressInterval.max;
                relPro += mul * progressInterval.min;
                mul = last - relPro;
            }
            
            Progress = relPro + mul * progress;
            _progressIntervals.Last.Value.progress = progress;
        }

        public void SetFinished()
        {
            Running = false;
            Finished = true;

            // Nested intervals are discarded so later progress reads come from the root.
            while (_progressIntervals.Count > 1)
            {
                _progressIntervals.RemoveLast();
            }

            if (!Canceled && string.IsNullOrEmpty(Error))
            {
                Progress = 1f;
            }
        }
        
        // Main purpose of this method is to manage threads (executed within an Enumerator)
        public IEnumerator RunWithHandler(Action action)
        {
            return RunWithHandler(_ => action(), null, null);
        }
        
        public IEnumerator RunWithHandler(Action<ProcessInfo> action)
        {
            return RunWithHandler(action, null, null);
        }

        // Main purpose of this method is to manage coroutines
        public IEnumerator RunWithHandler(MonoBehaviour launcher, Func<ProcessInfo, IEnumerator> coroutineFunc)
        {
            return RunWithHandler(null, launcher, coroutineFunc);
        }

        private IEnumerator RunWithHandler(Action<ProcessInfo> action, MonoBehaviour launcher, Func<ProcessInfo, IEnumerator> coroutineFunc)
        {
            // Every run creates its own progress display, which is closed once the work ends.
            _uiHandler = Prefabs.Instantiate<UIProcessStateDisplayer>();
            _uiHandler.Init(this);
            
            Running = true;

            if (action != null)
            {
                // The action runs on a worker thread while the coroutine polls Running each frame;
                // Running and SetFinished are written from that thread.
                new Thread(() => RunAction(action, true)).Start();
                while (Running)
                {
                    yield return null;
                }
            }
            else if (launcher != null && coroutineFunc != null)
            {
                yield return launcher.StartCoroutine(coroutineFunc(this));
                SetFinished();
            }
            
            _uiHandler.Close();
            // Waits for the close animation so the caller resumes only after the display is gone.
            yield return new WaitForSeconds(_uiHandler.AnimDuration);
        }

        public void ModifyTitle(string title)
        {
            if (_uiHandler != null)
            {
                _uiHandler.SetProcessName(title);
            }
        }

        // Main purpose of this method is to execute threads (in an Enumerator, but without UI)
        public IEnumerator Run(Action<ProcessInfo> action)
        {
            Running = true;
            // No display is shown and SetFinished is not called, so Finished stays false and
            // Success reports false.
            new Thread(() => RunAction(action, false)).Start();
            while (Running)
            {
                yield return null;
            }
        }

        private void RunAction(Action<ProcessInfo> action, bool setFinished)
        {
            try
            {
                action(this);
            }
            catch (Exception e)
            {
                Utils.LogError("Error: " + e.Message + " | " + e.StackTrace);
                // The exception is logged and a fixed error key is stored instead of being
                // rethrown, so the failure surfaces through HasError.
                Error = "GenericError_Message";
            }

            Running = false;

            if (setFinished)
            {
                SetFinished();
            }
        }

        private class ProgressInterval
        {
            public readonly float min;
            public readonly float max;
            public float progress;

            public ProgressInterval(float min, float max)
            {
                this.min = min;
                this.max = max;
                progress = 0f;
            }
        }
    }
}
