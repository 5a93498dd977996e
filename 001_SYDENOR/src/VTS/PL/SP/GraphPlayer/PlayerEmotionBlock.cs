/*
 * Applies every emotion key/value pair in the model to the avatar through the simulator, then
 * continues on output 0.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerEmotionBlock : GenericPlayerBlock<EmotionBlock>
    {
        public override void OnExecute()
        {
            foreach (var emotion in Model.Emotions)
            {
                _sim.SetAvatarEmotion(emotion.Key, emotion.Value);
            }
            TriggerOutput(0);
        }
    }
}
