/*
 * Places this pointer above a target rectangle's top centre plus an offset, then pushes it back
 * inside a limits rectangle shrunk by padding. Each frame Update sets the position once so the
 * pointer's own bounds can be measured there, then shifts it by the overlap on each axis and sets
 * it again.
 */
using UnityEngine;

namespace SYDENOR
{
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
			Vector2 position = new Vector3(bounds.center.x, bounds.yMax);
			position += this._posOffset;
			// This first move puts the pointer at the new spot before its bounds are read below.
			base.transform.position = position;
			Rect pointerRect;
			if (this._useChildren)
			{
				pointerRect = this._rectTransform.GetBoundsWithChildren();
			}
			else
			{
				pointerRect = this._rectTransform.GetBounds();
			}
			Rect limits = this._limits.GetBounds();
			// Padding shrinks the limits: left 10 and right 10 on a 300-wide area leave 280,
			// starting 10 further right.
			limits = new Rect(limits.x + (float)this._rectOffset.left, limits.y + (float)this._rectOffset.bottom, limits.width - (float)this._rectOffset.left - (float)this._rectOffset.right, limits.height - (float)this._rectOffset.top - (float)this._rectOffset.bottom);
			// Only one side per axis is corrected, so if the pointer is wider than the limits the
			// left edge wins.
			if (pointerRect.xMin < limits.xMin)
			{
				position.x += limits.xMin - pointerRect.xMin;
			}
			else if (pointerRect.xMax > limits.xMax)
			{
				position.x += limits.xMax - pointerRect.xMax;
			}
			if (pointerRect.yMin < limits.yMin)
			{
				position.y += limits.yMin - pointerRect.yMin;
			}
			else if (pointerRect.yMax > limits.yMax)
			{
				position.y += limits.yMax - pointerRect.yMax;
			}
			base.transform.position = position;
		}

		[SerializeField]
		private Vector2 _posOffset = Vector2.zero;
	}
}
