/*
 * Component on the simulation object that runs one timing coroutine per scenery slot. SetEvents
 * stops any coroutine for the slot and, when times are given, starts a new one. That coroutine
 * waits for the slot's video to start playing, then checks the playback time each frame and
 * reports the times in ascending order, passing each time's position in the original list. Before
 * a level switch all running coroutines are stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerVideoEventManager : MonoBehaviour
    {
        /// <summary>
        /// Keyed by slot id; an entry is overwritten when new events are set for the same slot.
        /// </summary>
        private Dictionary<int, Coroutine> _instances = new Dictionary<int, Coroutine>();

        // tasks

        private void Start()
        {
            ScenarioMain.Instance.BeforeSwitchLevel += BeforeSwitchLevel;
        }

        private void OnDestroy()
        {
            if (ScenarioMain.Exists)
            {
                ScenarioMain.Instance.BeforeSwitchLevel -= BeforeSwitchLevel;
            }
        }

        // callbacks

        private void BeforeSwitchLevel(ScenarioMain sender)
        {
            Clear();
        }

        // actions

        private void Clear()
        {
            foreach (KeyValuePair<int, Coroutine> instance in _instances)
            {
                if (instance.Value != null)
                {
                    StopCoroutine(instance.Value);
                }
            }
        }

        public void StopEvents(int slotID)
        {
            if (_instances.ContainsKey(slotID) && _instances[slotID] != null)
            {
                StopCoroutine(_instances[slotID]);
            }
        }

        public void SetEvents(int slotID, System.Action<int> onReached, List<float> eventTimes)
        {
            StopEvents(slotID);

            // An empty list only stops the previous events.
            if (eventTimes.Count > 0)
            {
                _instances[slotID] = StartCoroutine(WaitForEvents(slotID, onReached, eventTimes));
            }
        }

        // coroutines

        public IEnumerator WaitForEvents(int slotID, System.Action<int> onReached, List<float> eventTimes)
        {
            var media = ScenarioMain.Instance.GetSceneryMediaBySlotID(slotID);
            if (media == null)
            {
                yield break;
            }

            // media can be null if we have programmatic switch
            var displayer = media.Displayer;

            // The sorted copy is consumed from the front, while the caller's list keeps its order
            // so that the reported indices match the block's outputs.
            var sortedTimes = new List<float>(eventTimes);
            sortedTimes.Sort();

            while ( ! displayer.IsVideoPlaying() )
            {
                yield return null;
            }

            float toCheck = sortedTimes[0];

            // Ends when the video stops playing, so times past that point are never reported, and
            // at most one time is reported per frame. E.g. times [5, 2] report index 1 at 2 s,
            // then index 0 at 5 s.
            while (displayer.IsVideoPlaying() && sortedTimes.Count > 0)
            {
                if (displayer.GetVideoTime() >= toCheck)
                {
                    onReached(eventTimes.IndexOf(toCheck));

                    sortedTimes.RemoveAt(0);
                    if (sortedTimes.Count > 0)
                    {
                        toCheck = sortedTimes[0];
                    }
                }

                yield return null;
            }
        }
    }
}
