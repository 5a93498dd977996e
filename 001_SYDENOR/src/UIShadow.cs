/*
 * Applies a squared shadow to its own rect once at Start, with strength clamped to 0..1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {
	[RequireComponent(typeof(RectTransform))]
	public class UIShadow : MonoBehaviour {
		public float strength = 1.0f;
		public void Start() {
			var r = transform as RectTransform;
			UIUtils.ApplyShadow(r, EShadowType.Squared, 0, Mathf.Clamp01(strength), 1f);
		}
	}
}
