/*
 * Adds pull-to-refresh at both ends of the ScrollRect on the same object. Init resets the fill
 * images, hooks OnScroll to scroll changes and computes where the content stops during a refresh.
 * OnScroll measures how far the content is pulled past either end, and OnPull fills the matching
 * indicator. Once the pull reaches the required distance and the drag is released, OnPull fires
 * OnRefreshUp or OnRefreshDown. While refreshing, LateUpdate pins the content until EndRefreshing
 * is called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIRefreshScrollView : MonoBehaviour
	{
		public UIRefreshScrollView.RefreshEvent OnRefreshUp { get; set; } = new UIRefreshScrollView.RefreshEvent();

		public UIRefreshScrollView.RefreshEvent OnRefreshDown { get; set; } = new UIRefreshScrollView.RefreshEvent();

		public bool CanGoUp = true;

		public bool CanGoDown = true;

		[SerializeField]
		private Image _refreshImageUp;

		[SerializeField]
		private Image _refreshImageDown;

		[SerializeField]
		private float _pullDistanceRequiredRefresh = 80f;

		private ScrollRect _scrollRect;

		private bool _isPulled;

		private bool _isRefreshing;

		private Vector2 _positionStopUp;

		private Vector2 _positionStopDown;

		/// <summary>
		/// Read from the ScrollRect's object, for example a UIScrollView, so that Dragging is
		/// available.
		/// </summary>
		private IScrollable _scrollView;

		private bool _pullUp;

		public void Init()
		{
			this._refreshImageUp.gameObject.SetActive(true);
			this._refreshImageUp.fillAmount = 0f;
			this._refreshImageDown.gameObject.SetActive(true);
			this._refreshImageDown.fillAmount = 0f;
			this._pullUp = false;
			this._scrollRect = base.GetComponent<ScrollRect>();
			this._scrollView = this._scrollRect.GetComponent<IScrollable>();
			this._scrollRect.onValueChanged.AddListener(new UnityAction<Vector2>(this.OnScroll));
			this.ResetValue();
		}

		/// <summary>
		/// Call again when the content height changes. With content 1000 tall and a 600 viewport,
		/// the bottom stop is 1000 - 600 + 80 = 480, which is 80 past the bottom scroll limit.
		/// Content shorter than the viewport stops at 80. The top stop is always -80.
		/// </summary>
		public void ResetValue()
		{
			float y = this._scrollRect.content.GetComponent<RectTransform>().sizeDelta.y;
			float height = this._scrollRect.viewport.rect.height;
			if (y > height)
			{
				this._positionStopDown = new Vector2(this._scrollRect.content.anchoredPosition.x, y - height + this._pullDistanceRequiredRefresh);
			}
			else
			{
				this._positionStopDown = new Vector2(this._scrollRect.content.anchoredPosition.x, this._pullDistanceRequiredRefresh);
			}
			this._positionStopUp = new Vector2(this._scrollRect.content.anchoredPosition.x, -this._pullDistanceRequiredRefresh);
		}

		private void LateUpdate()
		{
			if (!this._isRefreshing || !this._isPulled)
			{
				return;
			}
			// Each frame of a refresh, the content is set back to the stop point of the end that
			// was pulled.
			if (this._pullUp)
			{
				this._scrollRect.content.anchoredPosition = this._positionStopUp;
			}
			else
			{
				this._scrollRect.content.anchoredPosition = this._positionStopDown;
			}
		}

		private void OnScroll(Vector2 normalizedPosition)
		{
			// pastTop is how far the content is pulled past the top; pastBottom how far past the bottom.
			float pastTop = -this.GetContentAnchoredPosition();
			// pastBottom turns negative once pulled past the bottom; with a limit of 400 and y at
			// 460 it is -60. OnPull takes the absolute value.
			float pastBottom = this._positionStopDown.y - this.GetContentAnchoredPosition() - this._pullDistanceRequiredRefresh;
			// Returns while the content sits between the two ends, more than 1 unit from each.
			if (pastTop < 1f && pastBottom > 1f)
			{
				return;
			}
			bool up = pastTop > 1f;
			this.OnPull((!up) ? pastBottom : pastTop, up);
		}

		private void OnPull(float distance, bool up)
		{
			// Ignored while a refresh runs or when that direction is disabled.
			if ((up && !this.CanGoUp) || (!up && !this.CanGoDown) || this._isRefreshing)
			{
				return;
			}
			float pullRatio = Math.Abs(distance) / this._pullDistanceRequiredRefresh;
			// The indicator starts filling at half the distance and is full at the whole distance:
			// with 80 required, a pull of 60 gives ratio 0.75 and fill (0.75 - 0.5) * 2 = 0.5.
			if (pullRatio >= 0.5)
			{
				if (up)
				{
					this._refreshImageUp.fillAmount = (pullRatio - 0.5f) * 2f;
				}
				else
				{
					this._refreshImageDown.fillAmount = (pullRatio - 0.5f) * 2f;
				}
			}
			else
			{
				this._refreshImageUp.fillAmount = 0f;
				this._refreshImageDown.fillAmount = 0f;
			}
			// A refresh needs two passes. A scroll event at full pull while dragging sets
			// _isPulled, and a later one with the drag released and the pull still at full
			// distance starts the refresh.
			if (!this._isPulled || !this._scrollView.Dragging)
			{
				if (pullRatio >= 1f)
				{
					if (this._scrollView.Dragging)
					{
						this._isPulled = true;
					}
					if (this._isPulled && !this._scrollView.Dragging)
					{
						this._isRefreshing = true;
						if (up)
						{
							this._pullUp = true;
							this._refreshImageUp.fillAmount = 0f;
							this.OnRefreshUp.Invoke();
						}
						else
						{
							this._pullUp = false;
							this._refreshImageDown.fillAmount = 0f;
							this.OnRefreshDown.Invoke();
						}
					}
				}
			}
		}

		private float GetContentAnchoredPosition()
		{
			return this._scrollRect.content.anchoredPosition.y;
		}

		/// <summary>
		/// Until this is called, new pulls are ignored and LateUpdate keeps the content pinned.
		/// </summary>
		public void EndRefreshing()
		{
			this._isPulled = false;
			this._isRefreshing = false;
		}

		public class RefreshEvent : UnityEvent
		{
		}
	}
}
