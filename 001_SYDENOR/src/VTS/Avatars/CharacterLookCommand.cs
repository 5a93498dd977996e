/*
 * A timeline command telling a character what to look at, whether to focus, and how fast to
 * switch. ToString names the target by climbing its parents to the first name starting "ch_" or
 * "POI ". It prints "Camera" when the chain runs out, including for a null target. A focused
 * command is marked with an arrow, an unfocused one with a tilde.
 */
using System;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
	public class CharacterLookCommand : TimelineCommand
	{ 
		public const float DEFAULT_LOOK_CHANGE_DURATION = 0.075f;

		public Transform target;
		public bool focused;

		public float changeDuration;

		public CharacterLookCommand (Transform target, bool focused, float delay = 0, float duration = 0, float changeDuration = DEFAULT_LOOK_CHANGE_DURATION, int priority = 0) {
			this.target = target;
			this.focused = focused;
			this.delay = delay;
			this.duration = duration;
			this.changeDuration = changeDuration;
			this.priority = priority;
		}

		public override string ToString()
		{
			Func<Transform, string> SearchNameInParent = null;
			SearchNameInParent = delegate (Transform parent)
			{
				if (parent == null)
					return "Camera";

				if (parent.name.StartsWith("ch_") || parent.name.StartsWith("POI "))
					return parent.name;

				return SearchNameInParent(parent.parent);
			};

			string name = SearchNameInParent(target);
			
			return "[" + (focused ? "⇢" : "~") + string.Format("{0}, {1} + {2}, {3}, {4}]", name, startTime, delay, duration, priority);
		}

	}

}
