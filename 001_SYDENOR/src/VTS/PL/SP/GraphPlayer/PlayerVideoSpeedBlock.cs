/*
 * Sets the playback speed of the video in a scenery slot, changing over the block's transition
 * time, then continues through output 0; an empty slot is skipped.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.SceneMedia;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerVideoSpeedBlock : GenericPlayerBlock<VideoSpeedBlock>
    {
        public override void OnExecute()
        {
            SceneryMedia media = _sim.GetSceneryMediaBySlotID(Model.SlotId);

            if (media != null)
            {
                media.Displayer.SetVideoSpeed(Model.VideoSpeed, Model.TransitionTime);
            }

            TriggerOutput(0);
        }
    }
}
