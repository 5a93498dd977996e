/*
 * Links buttons to sections of a scroll view. Each anchor's button scrolls to its first target and
 * is shown only while any target is active. Each frame, Update turns every anchor's highlight
 * objects off, then turns on those of the anchor judged current. When the view is scrolled to the
 * bottom, that is the last visible anchor. Otherwise it is the visible anchor with the lowest top
 * edge still at or above 90% of the viewport's top.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SYDENOR {
	public class UIScrollAnchors : MonoBehaviour {
		[System.Serializable]
		class ScrollAnchor {
			public Button goToButton;
			public GameObject[] targets;
			public GameObject[] activeIfVisible;

			public float GetMaxY() {
				// Starts at 0, so with no active target, or with every top below 0, the result is
				// 0.
				float maxY = 0;
				foreach (var t in targets) {
					if (t.activeInHierarchy) {
						Rect r = t.transform.GetWorldRect();
						maxY = Mathf.Max(maxY, r.yMax);
					}
				}
				return maxY; 
			}

			public void Set(bool active) {
				foreach (var a in activeIfVisible) {
					a.SetActive(active);
				}
			}

			public bool CheckVisibility() {
				bool visible = targets.ContainsOne((o) => o.activeInHierarchy);
				goToButton.gameObject.SetActive(visible);
				return visible;
			}
		}

		[SerializeField] private ScrollAnchor[] _anchors = null;
		[SerializeField] private ScrollRect _container = null;

		void Start() {
			for(int i = 0; i < _anchors.Length; ++i) {
				var anchor = _anchors[i];
				// The closure captures this local rather than i, so each button scrolls to its own
				// anchor.
				anchor.goToButton.AddListener(() => {
					GoTo(anchor);
				});
			}
		}
		
		void Update() {
			Rect viewportRect = _container.viewport.GetWorldRect();
			
			foreach(var a in _anchors) {
				a.Set(false);
			}

			ScrollAnchor activeAnchor = null;
			float currentMaxY = 0;

			foreach (var a in _anchors) {
				if (a.CheckVisibility()) {
					if(_container.verticalNormalizedPosition == 0) {
						activeAnchor = a;
					} else { 
						float maxY = a.GetMaxY();
						// Example: a viewport top of 1000 accepts anchors whose top is 900 or
						// higher.
						if (maxY >= viewportRect.yMax * 0.9f) {
							// A currentMaxY of 0 means no anchor has been picked yet.
							if(currentMaxY == 0 || maxY < currentMaxY) {
								currentMaxY = maxY;
								activeAnchor = a;
							}
						}
					}
				}
			}

			if (activeAnchor != null) {
				activeAnchor.Set(true);
			}
		}

		void GoTo(ScrollAnchor anchor) {
			_container.ScrollTo(anchor.targets[0].transform);
		}
	}
}
