/*
 * Sizes this RectTransform through anchors based on its parent's aspect ratio, with the width and
 * height spans swapped, and zeroes its offsets. SetLayout runs when the layout system asks for it
 * and also once a second, starting one second after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(RectTransform))]
	public class UIRotationFitter : MonoBehaviour, ILayoutSelfController, ILayoutController
	{
		private RectTransform _reference;

		private void Awake()
		{
			this._reference = base.transform.parent.GetComponent<RectTransform>();
			base.InvokeRepeating("SetLayout", 1f, 1f);
		}

		public void SetLayoutHorizontal()
		{
			this.SetLayout();
		}

		public void SetLayoutVertical()
		{
			this.SetLayout();
		}

		private void SetLayout()
		{
			if (this._reference == null)
			{
				this._reference = base.transform.parent.GetComponent<RectTransform>();
			}
			RectTransform rectTransform = base.transform as RectTransform;
			// For a 1600x900 parent at scale 1, the anchors run from 0.22 to 0.78 across and from
			// -0.39 to 1.39 up. That gives a 900x1600 rect: the parent's size with width and
			// height swapped.
			float ratio = this._reference.rect.size.x / this._reference.rect.size.y;
			float halfAnchorHeight = ratio / 2f;
			float halfAnchorWidth = 1f / ratio / 2f;
			rectTransform.anchorMin = new Vector2(0.5f - halfAnchorWidth / rectTransform.localScale.x, 0.5f - halfAnchorHeight / rectTransform.localScale.x);
			rectTransform.anchorMax = new Vector2(0.5f + halfAnchorWidth / rectTransform.localScale.y, 0.5f + halfAnchorHeight / rectTransform.localScale.y);
			rectTransform.anchoredPosition = Vector3.zero;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.zero;
		}
	}
}
