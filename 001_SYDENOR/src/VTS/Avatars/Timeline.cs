using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    /// <summary>
    /// Commands compete by priority. Only the valid command with the highest priority is current,
    /// and the latest added one wins a tie.
    /// </summary>
    public class Timeline<T> where T : TimelineCommand
    {
        public Action<T> OnCommandChange { get; set; }
        
        protected List<T> _timeline = new List<T>();

        protected T _currentCommand;
        
        /// <summary>
        /// Add command at the end of the timeline
        /// </summary>
        /// <param name="command"></param>
        public void AddCommand(T command)
        {
            // Init fixes startTime from the delay at insertion time, so a command's delay counts
            // from when it is added.
            command.Init();
            _timeline.Add(command);

            Clean(command.priority);
            Check();
        }

        /// <summary>
        /// Check the priority of the Commands in the timeline, if the current is not the highest, activate the new command
        /// </summary>
        public void Check()
        {
            if (_timeline.Count == 0 && _currentCommand == null)
                return;

            T newCommand = _timeline.Count == 0 ? null : GetHighestCommand();

            // No change when the same command still wins, so OnCommandChange is not raised again.
            if (ReferenceEquals(_currentCommand, newCommand))
                return;
                
            // Subclasses can take over a switch between two commands without the change event. The
            // first command, or a change to null, always raises the event.
            if (_currentCommand != null && newCommand != null && OnCheck(newCommand))
                SetCurrentCommand(newCommand);
            else{
                SetCurrentCommand(newCommand);
                OnCommandChange?.Invoke(newCommand);
            }
        }
        
        /// <summary>
        /// Return true to switch to the new command without invoking OnCommandChange.
        /// </summary>
        protected virtual bool OnCheck(T newCommand)
        {
            return false;
        }

        /// <summary>
        /// Search the first Highest priority command still valid.
        /// </summary>
        private T GetHighestCommand()
        {
            var time = Time.time;
            var result = _timeline.FindAll(c => c.IsTimeValid(time));
            // maxPriority starts at 0, so when every valid command has a negative priority,
            // GetLast finds none and null becomes current.
            var maxPriority = 0;
            foreach (var t in result)
            {
                if (t.priority > maxPriority)
                    maxPriority = t.priority;
            }

            return result.GetLast(c => c.priority == maxPriority);
        }

        /// <summary>
        /// Change the current command and clean the timeline
        /// </summary>
        private void SetCurrentCommand(T newCommand)
        {
            int priorityToClean = -1;
            if (_currentCommand != null)
                priorityToClean = _currentCommand.priority;

            _currentCommand = newCommand;

            // Nothing is cleaned when there was no previous command, since priorityToClean stays
            // -1.
            if (priorityToClean >= 0)
                Clean(priorityToClean); // When the current command is overtaken, the other commands of that priority are useless.
        }

        /// <summary>
        /// Remove all invalid command
        /// </summary>
        /// <param name="priority"></param>
        public void Clean(int priority)
        {
            var time = Time.time;
            // Finished finite commands of this priority are dropped. Infinite ones never count as
            // past.
            _timeline.RemoveAll(c => c.priority == priority && c.IsInThePast(time));


            // Walks from newest to oldest and removes older same-priority commands that a newer
            // one covers. The index is recomputed each pass because removals shift the list.
            for (int i = 0; i < _timeline.Count - 1; i++) // skip last
            {
                int index = _timeline.Count - 1 - i; // test the latest first

                var cmd = _timeline[index];
                for (int j = index - 1; j >= 0; j--)
                {
                    if (_timeline[j].IsOverlappedBy(cmd, time))
                        _timeline.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Force the timeline to stop the priority.
        /// Call an OnCommandChange (using Check)
        /// </summary>
        public void RemoveCommands(int priority)
        {
            // Removes the whole priority, including the current command. Check then picks a
            // replacement and raises the change event.
            _timeline.RemoveAll(c => c.priority == priority);

            Clean(priority);
            Check();
        }

        public void Log()
        {
            var logs = _timeline.ConvertAll(c => c == _currentCommand
                                                ? c.ToString().ToBold().ToColored(Color.cyan) :
                                                  c.ToString());
            
            Debug.Log($"[{Time.time}] {GetType()} [{_timeline.Count}]: {logs.ToStringList(" < ")}");
        }
    }

    public abstract class TimelineCommand
    {
        public const float EPSILON = 1e-3f;
        public float delay;
        public float duration;
        public int priority;
        public float startTime;

        /// <summary>
        /// A duration of about 0 or less means the command lasts until it is removed or overlapped.
        /// </summary>
        public bool IsInfinite => duration <= EPSILON;

        public bool IsFinite => !IsInfinite;

        public void Init()
        {
            startTime = Time.time + delay;
        }

        public bool IsTimeValid(float time)
        {
            // EPSILON lets a command count as valid when checked in the same frame it starts.
            return startTime - EPSILON <= time && (IsInfinite || time <= startTime + duration);
        }

        public bool IsInThePast(float time)
        {
            return IsFinite && startTime + duration < time;
        }

        /// <summary>
        /// testing if the other command is in the way of this one. If true, it's possible to remove this one IF
        /// both have the same priority.
        /// </summary>
        public bool IsOverlappedBy(TimelineCommand other, float time)
        {
            // Only the part of this command still to come counts, so a later command that starts
            // before now still covers it.
            var startTime = Mathf.Max(this.startTime, time);
            var otherStartTime = other.startTime - EPSILON;

            if (other.priority != priority)
                return false;

            if (otherStartTime > startTime)
                return false;

            // A newer infinite command that starts no later than this one covers it whatever this
            // one's end time is.
            if (other.IsInfinite)
                return true;

            if (IsInfinite)
                return false;

            var endTime = this.startTime + duration;
            // A finite command covers this one only if it ends no earlier. For example, this one
            // runs 0-5 and the other 0-4, so it is kept.
            if (other.startTime + other.duration + EPSILON < endTime)
                return false;
            return true;
        }

        public override string ToString()
        {
            return $"[{startTime} + {delay}, {duration}]";
        }
    }
}
