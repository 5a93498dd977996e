using UnityEngine;

namespace SYDENOR
{
	/// <summary>
	/// Places this element above the target's top centre and nudges it to stay inside the limit
	/// rect.
	/// </summary>
	public class UIRectPointer : MonoBehaviour
	{
		private RectTransform _rectTransform;

		[SerializeField]
		private RectTransform _target;

		[SerializeField]
		private RectTransform _limits;

		[SerializeField]
		private RectOffset _rectOffset;

		[SerializeField]
		private bool _useChildren;

		public RectTransform Limits
		{
			get
			{
				return this._limits;
			}
		}

		public void Start()
		{
			this._rectTransform = (base.transform as RectTransform);
		}

		public void SetTarget(RectTransform target)
		{
			this._target = target;
		}

		public void Update()
		{
			if (this._target == null)
			{
				return;
			}
			Rect bounds = this._target.GetBounds();
			Vector2 vector = new Vector3(bounds.center.x, bounds.yMax);
			// The offset is applied before clamping, so it can never push the pointer out of the
			// limits.
			vector += this._posOffset;
			// The position is set first so the bounds below are measured where the pointer would
			// sit.
			base.transform.position = vector;
			Rect rect2;
			if (this._useChildren)
			{
				rect2 = this._rectTransform.GetBoundsWithChildren();
			}
			else
			{
				rect2 = this._rectTransform.GetBounds();
			}
			Rect bounds2 = this._limits.GetBounds();
			// Shrinks the limits by the padding: left 10 and right 20 on a width 300 give an area
			// 270 wide starting 10 in.
			bounds2 = new Rect(bounds2.x + (float)this._rectOffset.left, bounds2.y + (float)this._rectOffset.bottom, bounds2.width - (float)this._rectOffset.left - (float)this._rectOffset.right, bounds2.height - (float)this._rectOffset.top - (float)this._rectOffset.bottom);
			// Only one side is corrected per axis; a pointer wider than the limits stays aligned
			// to the left or bottom edge.
			if (rect2.xMin < bounds2.xMin)
			{
				vector.x += bounds2.xMin - rect2.xMin;
			}
			else if (rect2.xMax > bounds2.xMax)
			{
				vector.x += bounds2.xMax - rect2.xMax;
			}
			if (rect2.yMin < bounds2.yMin)
			{
				vector.y += bounds2.yMin - rect2.yMin;
			}
			else if (rect2.yMax > bounds2.yMax)
			{
				vector.y += bounds2.yMax - rect2.yMax;
			}
			base.transform.position = vector;
		}

		[SerializeField]
		private Vector2 _posOffset = Vector2.zero;
	}
}
