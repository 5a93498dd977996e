/*
 * Expression function moveMediaSlot tweens the scenery media found for one media slot to the
 * position, rotation and size of another slot of the current scenery. Both indices are 1-based and
 * must be valid in the config's MediaSlots. The duration defaults to 1 and the delay to 0. Any
 * failed lookup makes the call do nothing.
 */
using UnityEngine;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.Avatars;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.SceneMedia;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class MoveMediaSlotFunction : Function
    {
        public MoveMediaSlotFunction() : base("moveMediaSlot")
        {
            AddVoidOverload((int sourceSlotIndex, int destinationSlotIndex) =>
            {
                MoveMediaSlot(sourceSlotIndex, destinationSlotIndex);
            });
            AddVoidOverload((int sourceSlotIndex, int destinationSlotIndex, float duration) =>
            {
                MoveMediaSlot(sourceSlotIndex, destinationSlotIndex, duration);
            });
            AddVoidOverload((int sourceSlotIndex, int destinationSlotIndex, float duration, float delay) =>
            {
                MoveMediaSlot(sourceSlotIndex, destinationSlotIndex, duration, delay);
            });
        }

        static void MoveMediaSlot(int sourceSlotIndex, int destinationSlotIndex, float duration = 1, float delay = 0)
        {
            if (!Singleton<ScenarioMain>.Exists) return;
            var scenarioMain = Singleton<ScenarioMain>.Instance;
            if (scenarioMain.CurrentSceneryHandler == null
                || scenarioMain.CurrentSceneryHandler.Scenery == null) return;
            // Both indices are converted to 0-based: moveMediaSlot(1, 3) checks MediaSlots[0] and
            // MediaSlots[2], then targets MediaSlots[2].
            sourceSlotIndex--;
            destinationSlotIndex--;
            var mediaSlots = scenarioMain.CurrentSceneryHandler.Scenery.Config.MediaSlots;
            if (!(mediaSlots.IsValidIndex(sourceSlotIndex))) return;
            if (!(mediaSlots.IsValidIndex(destinationSlotIndex))) return;
            // The media is looked up by the decremented source index, and no media for that slot
            // ends the call.
            SceneryMedia sceneryMedia = scenarioMain.GetSceneryMediaBySlotID(sourceSlotIndex);
            if (sceneryMedia == null) return;
            // A running translator on this media is stopped and destroyed first, so the new tween
            // alone moves it and starts resizing from the media's current size.
            if (sceneryMedia.TryGetComponent<MediaSlotTranslator>(out var translator))
            {
                translator.Stop();
            }
            var newTranslator = sceneryMedia.gameObject.AddComponent<MediaSlotTranslator>();
            newTranslator.Init(sceneryMedia, mediaSlots[destinationSlotIndex], duration, delay);
        }
    }
}
