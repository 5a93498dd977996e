/*
 * Loads a media into a scenery slot and attaches timed events to it. The event times go to the
 * simulation's PlayerVideoEventManager, which calls back with the index of each time reached. The
 * block maps event i to output i + 1 and the optional video end to the last output, and itself
 * continues at once through output 0.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.SceneMedia;
using UnityEngine.Video;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerVideoEventBlock : GenericPlayerBlock<VideoEventBlock>
    {
        private UIMediaDisplayer _displayer;

        #region Actions

        public override void OnExecute()
        {
            var mediaManager = PersistentSingleton<MediaManager>.Instance;
            _displayer = null;

            SceneryMedia media = _sim.GetSceneryMediaBySlotID(Model.SlotId);
            if (media != null)
            {
                media.Load(mediaManager.GetMediaByPath(Model.MediaReference), null);
                _displayer = media.Displayer;
            }

            // register or update event callbacks
            PlayerVideoEventManager manager = _sim.GetOrAddComponent<PlayerVideoEventManager>();
            // When there is no slot or no displayer, any events still waiting for this slot are
            // stopped.
            if (media == null || _displayer == null)
            {
                manager.StopEvents(Model.SlotId);
            }
            else
            {
                var eventTimes = new List<float>();
                foreach (FloatData time in Model.EventTimes)
                {
                    eventTimes.Add(time);
                }
                manager.SetEvents(Model.SlotId, OnEventReached, eventTimes);

                // register video end callback
                if (Model.HasVideoEndEvent)
                {
                    // The end callback removes itself, so it fires once per registration.
                    _displayer.AddVideoEndEvent(OnVideoEndEvent);
                }
            }

            TriggerOutput(0);
        }

        private void OnVideoEndEvent(VideoPlayer video)
        {
            if (_displayer != null)
            {
                _displayer.RemoveVideoEndEvent(OnVideoEndEvent);
            }

            TriggerOutput(Outputs.Length - 1);
        }

        private void OnEventReached(int eventIndex)
        {
            // Output 0 is the immediate continuation, so event 0 goes to output 1.
            TriggerOutput(eventIndex + 1);
        }
        #endregion
    }
}
