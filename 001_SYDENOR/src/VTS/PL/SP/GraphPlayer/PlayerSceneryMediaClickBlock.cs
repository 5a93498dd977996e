/*
 * Turns a scenery slot's media into a clickable button for the graph, or disables clicking on it.
 * When the block waits for the click, only the click fires output 0. Otherwise output 0 fires at
 * once and a later click fires output 1.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSceneryMediaClickBlock : GenericPlayerBlock<SceneryMediaClickBlock>
    {
        public override void OnExecute()
        {
            bool clickable = false;

            SYDENOR.VTS.SceneMedia.SceneryMedia media = _sim.GetSceneryMediaBySlotID(Model.SlotIndex.Value);
            if (media != null)
            {
                var oClickable = Model.Clickable.Value;
                media.SetRaycastEnabled(oClickable);
                media.Button.enabled = oClickable;

                if (oClickable)
                {
                    // Clears handlers from earlier runs so one click cannot fire several outputs.
                    media.Button.onClick.RemoveAllListeners();
                    media.Button.AddListener(() =>
                    {
                        _sim.AddGameEvent(new GameEvent(this, "mcl", new object[] { Model.SlotIndex.Value }));
                        _sim.CheckReturnPoint(Model.RegisterReturnPoint);
                        TriggerOutput(Model.WaitClick.Value ? 0 : 1);
                    });
                    clickable = true;
                }
            }

            // A missing slot or a non-clickable media never waits, so the graph continues at once.
            if (!Model.WaitClick.Value || !clickable)
            {
                TriggerOutput(0);
            }
        }
    }
}
