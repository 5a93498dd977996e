/*
 * Data reference that also stores a screen ratio, passing fixed base arguments.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
	public class MediaRef : DataRef
	{
		public float ScreenRatio { get; private set; }

		public MediaRef(RefsCollector collector, AbstractData data, float screenRatio, string name) : base(collector, data, 0, name, null)
		{
			ScreenRatio = screenRatio;
		}
	}
}
