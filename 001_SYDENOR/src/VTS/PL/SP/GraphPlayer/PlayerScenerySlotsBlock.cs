/*
 * Loads several medias into scenery slots and then continues the graph. GetMediaRefs gives the
 * base class each distinct, non-empty reference to load. OnAllMediasLoaded passes each slot its
 * media and counts down as load callbacks arrive or slots turn out to be missing. A coroutine
 * fires output 0 when the count reaches zero or after five seconds, whichever comes first.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.SceneMedia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerScenerySlotsBlock : GenericMediaPlayerBlock<ScenerySlotsBlock>
    {
        private const float WAIT_MAX_TIME = 5f;
        private float _timeLimit;
        /// <summary>
        /// Number of slot loads still pending, shared between the load loop, OnVideoLoaded and
        /// WaitForLoad.
        /// </summary>
        private int _waitingCount;

        protected override string[] GetMediaRefs()
        {
            List<string> medias = new List<string>();
            foreach (ScenerySlotsValue value in Model.ScenerySlotsValues)
            {
                if (!value.MediaReference.IsNullOrEmpty)
                    medias.AddIfNew(value.MediaReference.Value);
            }
            return medias.ToArray();
        }

        protected override void OnAllMediasLoaded()
        {
            // One per slot; each callback or missing slot subtracts one. With 3 slots and one
            // missing, 2 callbacks remain to wait for.
            _waitingCount = Model.ScenerySlotsValues.Count;
            // The deadline means a callback that never arrives holds the graph for at most
            // WAIT_MAX_TIME seconds.
            _timeLimit = Time.time + WAIT_MAX_TIME;
            _sim.StartCoroutine(WaitForLoad());

            for (int i = 0; i < Model.ScenerySlotsValues.Count; i++)
            {
                ScenerySlotsValue value = Model.ScenerySlotsValues[i];
                SceneryMedia media = _sim.GetSceneryMediaBySlotID(value.SlotId.Value);
                if (media != null)
                    media.Load(MediaManager.Instance.GetMediaByPath(value.MediaReference.Value), value.Aspect.Value, value.BackgroundColor.Value, value.VideoPlayMode.Value, value.VideoVolume.Value, OnVideoLoaded);
                else _waitingCount--;
            }
        }

        void OnVideoLoaded()
        {
            _waitingCount--;
        }

        IEnumerator WaitForLoad()
        {
            // Checked once per frame, so output 0 fires on the first frame after the count hits
            // zero or time runs out.
            while (_waitingCount > 0 && Time.time < _timeLimit)
            {
                yield return null;
            }
            TriggerOutput(0);
        }
    }
}
