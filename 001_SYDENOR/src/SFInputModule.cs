/*
 * Extends the standalone input module to return the left mouse pointer's event data, or null if
 * none is recorded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SYDENOR {
	public class SFInputModule : StandaloneInputModule {
		public PointerEventData GetPointerData() {
			if (m_PointerData.TryGetValue(PointerInputModule.kMouseLeftId, out var value)) {
				return value;
			}
			return null;
		}
	}
}
