/*
 * An emotion command timeline in which OnCheck treats a new command as matching the current one
 * only when both type and level are equal.
 */
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class EmotionTimeline : Timeline<EmotionCommand>
    {
        protected override bool OnCheck(EmotionCommand newCommand)
        {
            return _currentCommand.type == newCommand.type &&
                   _currentCommand.level == newCommand.level;
        }
    }
}
