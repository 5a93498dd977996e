/*
 * Retargets a colour editor panel. Each ValueDataBind closes the panel, waits for its close
 * animation, rebinds both the picker and the text field to the new StringData and reopens. A call
 * made mid-transition stops the earlier coroutine first, so only the latest target is bound.
 */
using System.Collections;
using UnityEngine;

namespace SYDENOR
{
	public class UIColorEditPanel : UIAutoCloseableGroup
	{
		[SerializeField]
        private UIColorPicker _colorPicker;
		[SerializeField]
		private UIColorField _colorField;
		private Coroutine _currentTransition;

        public void ValueDataBind(StringData target, bool instant = false, bool useAlpha = false)
        {
			if (_currentTransition != null)
				StopCoroutine(_currentTransition);

			_currentTransition = StartCoroutine(EditColorPickerTarget(target, instant, useAlpha));
        }

		IEnumerator EditColorPickerTarget(StringData target, bool instant, bool useAlpha)
		{
			Close(instant);
			while (IsAnimated)
				yield return null;

			this._colorPicker.ForceDestroyAllBinds();
			this._colorPicker.ValueDataBind(target, useAlpha);

			this._colorField.ForceDestroyAllBinds();
			this._colorField.ValueDataBind(target, useAlpha);

			Open(instant);
		}

		/// <summary>
		/// The picker's GameObject is active only while the panel is open, so its per-frame hover
		/// sampling stops when the panel closes.
		/// </summary>
		protected override void OnOpen()
		{
			base.OnOpen();
			_colorPicker.gameObject.SetActive(true);
        }

		protected override void OnClose()
		{
			base.OnClose();
			_colorPicker.gameObject.SetActive(false);
		}
	}
}
