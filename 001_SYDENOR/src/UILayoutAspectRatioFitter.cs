/*
 * Keeps a LayoutElement's preferred size in a fixed ratio to the RectTransform's current size,
 * recomputing it every frame and also in the editor. In WidthControlsHeight mode, a width of 200
 * with ratio 2 gives a preferred height of 100. In HeightControlsWidth mode, a height of 100 gives
 * a preferred width of 200. Other modes change nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(LayoutElement))]
	public class UILayoutAspectRatioFitter : MonoBehaviour
	{
		private RectTransform _rectTransform;

		private LayoutElement _target;

		[SerializeField]
		private AspectRatioFitter.AspectMode _mode;

		[SerializeField]
		private float _ratio = 1f;

		private void Start()
		{
			this._rectTransform = (base.transform as RectTransform);
			this._target = base.gameObject.GetComponent<LayoutElement>();
		}

		private void Update()
		{
			float controllingSize;
			switch (this._mode)
			{
			case AspectRatioFitter.AspectMode.WidthControlsHeight:
			{
				controllingSize = this._rectTransform.rect.width;
				float preferredHeight = controllingSize / this._ratio;
				this._target.preferredHeight = preferredHeight;
				break;
			}
			case AspectRatioFitter.AspectMode.HeightControlsWidth:
			{
				controllingSize = this._rectTransform.rect.height;
				float preferredWidth = controllingSize * this._ratio;
				this._target.preferredWidth = preferredWidth;
				break;
			}
			}
		}
	}
}
