/*
 * Timeline command setting a mood and its level. Its change duration defaults to 1 second, against
 * 0.075 for look commands. ToString prints type, level, start time plus delay, duration and
 * priority.
 */
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
	public class EmotionCommand : TimelineCommand
	{
		public EMood type;
		public int level;
		public float changeDuration;

		public EmotionCommand(EMood type, int level, float delay = 0, float duration = 0, float changeDuration = 1f, int priority = 0)
		{
			this.type = type;
			this.level = level;
			this.delay = delay;
			this.duration = duration;
			this.changeDuration = changeDuration;
			this.priority = priority;
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}, {2} + {3}, {4}, {5}]", type, level, startTime, delay, duration, priority);
		}
	}
}
