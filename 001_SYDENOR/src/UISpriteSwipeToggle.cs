/*
 * A Toggle that shows the on or off sprite on its target Image to match isOn. The sprite is set in
 * Awake, on each value change and on each visual state transition. Nothing is changed when the
 * target graphic is not an Image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SYDENOR {
	public class UISpriteSwipeToggle : Toggle {
		[SerializeField] private Sprite _on = null;
		[SerializeField] private Sprite _off = null;

		protected override void Awake() {
			base.Awake();

			var image = targetGraphic as Image;
			if (image != null) {
				image.sprite = isOn ? _on : _off;
			}

			onValueChanged.AddListener(value => {
				var img = targetGraphic as Image;
				if (img != null) {
					img.sprite = value ? _on : _off;
				}
			});
		}

		protected override void DoStateTransition(SelectionState state, bool instant) {
			base.DoStateTransition(state, instant);

			var image = targetGraphic as Image;
			if (image != null) {
				image.sprite = isOn ? _on : _off;
			}
		}
	}
}
