/*
 * A list item that sizes itself so a set number of items fill the visible list area. OnItemChanged
 * caches the grandparent rect, the parent layout group's direction and spacing, and the item's
 * LayoutElement. Update then sets the minimum width or height every frame and depends on that call
 * having run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public abstract class UIResizableListItem<T> : UIObservableListItem<T>
	{
		[SerializeField]
		private int _visibleItemCount;

		private RectTransform _listContainer;

		private bool _horizontal;

		private float _itemSpacing;

		private LayoutElement _layoutElement;

		protected override void OnItemChanged()
		{
			if (this._visibleItemCount < 1)
			{
				this._visibleItemCount = 1;
			}
			this._listContainer = (RectTransform)base.transform.parent.parent;
			HorizontalOrVerticalLayoutGroup horizontalOrVerticalLayoutGroup = base.transform.parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
			this._horizontal = (horizontalOrVerticalLayoutGroup is HorizontalLayoutGroup);
			this._itemSpacing = horizontalOrVerticalLayoutGroup.spacing;
			this._layoutElement = base.GetComponent<LayoutElement>();
		}

		protected virtual void Update()
		{
			// With 3 visible items, spacing 10 and a 320-wide container, each item gets (320 - 2 *
			// 10) / 3 = 100.
			float num = (float)(this._visibleItemCount - 1) * this._itemSpacing;
			if (this._horizontal)
			{
				this._layoutElement.minWidth = (this._listContainer.rect.width - num) / (float)this._visibleItemCount;
			}
			else
			{
				this._layoutElement.minHeight = (this._listContainer.rect.height - num) / (float)this._visibleItemCount;
			}
		}
	}
}
