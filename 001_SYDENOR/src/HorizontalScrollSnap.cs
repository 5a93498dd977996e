/*
 * Makes a horizontal or vertical ScrollRect settle on item positions: each frame Update counts the
 * active children of the content, and when that count changes it rebuilds the page dots and
 * recomputes the snap step. It then starts a snap to the nearest position. NextScreen,
 * PreviousScreen and OnEndDrag all pick a target item index and pass it to StartLerp. StartLerp
 * clamps the index, updates the page label, dots and buttons, and arms the interpolation. Update
 * then eases CurrentValue toward that target. OnBeginDrag cancels the interpolation so it does not
 * fight the user's drag.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// This script allows to add a small bevior to a horizontal scrollview so it behave like a snap scrollview. The scrollview will always scrool to the closest item of its content.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public int VisibleCount => _visibleCount;
        public ScrollRect ScrollRect { get; private set; }
        public Button NextButton => _nextbutton;
        public Button PreviousButton => _previousButton;
        /// <summary>
        /// Reads and writes the horizontal normalized position when horizontal scrolling is
        /// enabled, otherwise the vertical one, so the snapping works on either axis.
        /// </summary>
        public float CurrentValue
        {
            get
            {
                if (ScrollRect.horizontal)
                {
                    return ScrollRect.horizontalNormalizedPosition;
                }
                else
                {
                    return ScrollRect.verticalNormalizedPosition;
                }
            }
            set
            {
                if (ScrollRect.horizontal)
                {
                    ScrollRect.horizontalNormalizedPosition = value;
                }
                else
                {
                    ScrollRect.verticalNormalizedPosition = value;
                }
            }
        }

        [SerializeField] private int _visibleCount;
        [SerializeField] Button _nextbutton;
        [SerializeField] Button _previousButton;
        [SerializeField] Image _shadow;
        [SerializeField] TMP_Text _currentPageLabel;
        [SerializeField] private Image _dotTemplate;
        /// <summary>
        /// Dot instances cloned from _dotTemplate, one per active content child, kept in creation
        /// order; index i is highlighted when item i is inside the visible window.
        /// </summary>
        private List<Image> _dots = new List<Image>();

        /// <summary>
        /// Normalized distance between two neighbouring snap positions; item index k targets k *
        /// _snapOffset.
        /// </summary>
        private float _snapOffset;
        /// <summary>
        /// Number of snap steps beyond the first position: active children minus visible count.
        /// FindClosest tests positions 0 to _ticks.
        /// </summary>
        private int _ticks = 1;

        private float _lerpTarget;
        private float _currentLerp;
        private bool _lerp;
        /// <summary>
        /// Starts at -1, so the first Update always sees a changed count and lays out dots, step
        /// and target even when the content is empty.
        /// </summary>
        private int _currentChildCount = -1;

        private void Awake()
        {
            ScrollRect = GetComponent<ScrollRect>();
            if (_dotTemplate != null)
            {
                _dotTemplate.gameObject.SetActive(false);
            }
            if (_nextbutton != null)
            {
                _nextbutton.AddListener(NextScreen);
            }
            if (_previousButton != null)
            {
                _previousButton.AddListener(PreviousScreen);
            }
        }

        private void Update()
        {
            int currentChildCount = 0;

            foreach (Transform item in ScrollRect.content)
            {
                if (item.gameObject.activeSelf) currentChildCount++;
            }

            if (currentChildCount != _currentChildCount)
            {
                _currentChildCount = currentChildCount;

                if (_dotTemplate != null)
                {
                    // A single item or an empty list shows no dots, so the dot list is emptied
                    // rather than showing one lone dot.
                    int dotCount = _currentChildCount >= 2 ? _currentChildCount : 0;

                    //Create and destroy dots if needed
                    while (dotCount > _dots.Count)
                    {
                        var dot = Instantiate(_dotTemplate);
                        dot.gameObject.SetActive(true);
                        // Clones go under the template's own parent, next to the hidden template,
                        // so they share its layout.
                        _dotTemplate.transform.parent.AddChildNormalized(dot);
                        _dots.Add(dot);
                    }
                    while (dotCount < _dots.Count)
                    {
                        // Surplus dots are removed from the front of the list; dot colours are
                        // reassigned by index in StartLerp, so which instances go does not matter.
                        Destroy(_dots[0].gameObject);
                        _dots.RemoveAt(0);
                    }
                }

                // Example: 5 active children with 2 visible gives 3 ticks and a step of 1/3. The
                // positions are 0, 0.333, 0.667 and 1 for item indices 0 to 3.
                _ticks = _currentChildCount - _visibleCount;
                if (_ticks >= 1)
                {
                    // With fewer than one tick the snap step keeps its last value, and StartLerp
                    // clamps the index to zero, so the target is 0.
                    _snapOffset = 1f / _ticks;
                }
                else if (_shadow != null)
                {
                    _shadow.gameObject.SetActive(false);
                }
                StartLerp(FindClosest());
            }
            if (_lerp)
            {
                // Exponential easing: each frame covers a share of the remaining gap equal to
                // deltaTime * 10, capped at the whole gap by Lerp's clamped t, so movement slows
                // as it nears the target.
                _currentLerp = Mathf.Lerp(_currentLerp, _lerpTarget, Time.deltaTime * 10f);
                // Without this threshold the easing would only approach the target asymptotically.
                // Snapping once within 0.005 lets _lerp turn off and stops writing to the
                // ScrollRect.
                if (Mathf.Abs(_currentLerp - _lerpTarget) < 0.005f)
                {
                    _currentLerp = _lerpTarget;
                    _lerp = false;
                }
                CurrentValue = _currentLerp;
            }
        }

        public void NextScreen()
        {
            // Steps relative to the position currently nearest, not to the last target, so a press
            // during an unfinished snap moves one step from where the view is now. StartLerp
            // clamps an overshoot at either end.
            StartLerp(FindClosest() + 1);
        }

        public void PreviousScreen()
        {
            StartLerp(FindClosest() - 1);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Stops Update from overwriting the normalized position while the user is dragging.
            _lerp = false;
        }

        public void OnDrag(PointerEventData eventData)
        {

        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // On release the view eases to whichever snap position is nearest to where the drag
            // left it.
            StartLerp(FindClosest());
        }

        public void StartLerp(int itemIndex)
        {
            // The highest index is the one that puts the last item at the end of the visible
            // window. With no more children than visible slots it is 0, and only the first
            // position is reachable.
            int maximumItemIndex = Mathf.Max(0, _currentChildCount - _visibleCount);
            itemIndex = Mathf.Clamp(itemIndex, 0, maximumItemIndex);

            if (_currentPageLabel != null)
            {
                if (_currentChildCount != 0)
                {
                    // Shows the clamped index plus one over the total child count. Example: index
                    // 3 of 5 children shows "4 / 5" even though only indices 0 to 3 are reachable
                    // when 2 are visible.
                    _currentPageLabel.text = (itemIndex + 1) + " / " + _currentChildCount;
                }
                else
                {
                    _currentPageLabel.text = string.Empty;
                }
            }

            float snapOffset = itemIndex * _snapOffset;

            // Clamp01 keeps the target inside the ScrollRect's normalized range.
            _lerpTarget = Mathf.Clamp01(snapOffset);
            // Easing starts from the actual scroll position, which may have been moved by a drag
            // since the last snap.
            _currentLerp = CurrentValue;
            _lerp = true;

            for (int i = 0; i < _dots.Count; i++)
            {
                // Example: with 2 visible and index 1, dots 1 and 2 are white and the rest gray.
                _dots[i].color = (i >= itemIndex
                                && i < itemIndex + _visibleCount)
                                ? Color.white : Color.gray;
            }

            // Both arrows are shown only when there is more content than fits. Previous is usable
            // above index 0, and next below the last reachable index.
            _previousButton.gameObject.SetActive(_currentChildCount > _visibleCount);
            _previousButton.interactable = itemIndex > 0;
            _previousButton.Reactivate();

            _nextbutton.gameObject.SetActive(_currentChildCount > _visibleCount);
            _nextbutton.interactable = itemIndex < maximumItemIndex;
            _nextbutton.Reactivate();
        }

        /// <summary>
        /// Jumps to position 0 at once, with no easing, and sets the arrow states for the first
        /// page. The page label and dot colours are left as they were.
        /// </summary>
        public void GoToFirst()
        {
            _currentLerp = 0f;
            _lerp = false;
            CurrentValue = _currentLerp;

            _previousButton.gameObject.SetActive(_currentChildCount > _visibleCount);
            _previousButton.interactable = false;
            _previousButton.Reactivate();

            _nextbutton.gameObject.SetActive(_currentChildCount > _visibleCount);
            // Next is made interactable when any children exist, unlike StartLerp, which requires
            // the index to be below the last reachable one.
            _nextbutton.interactable = _currentChildCount > 0;
            _nextbutton.Reactivate();
        }

        /// <summary>
        /// Returns the snap index whose position lies nearest to the current normalized value.
        /// Index 0 (position 0) is the starting candidate.
        /// </summary>
        private int FindClosest()
        {
            float currentValue = CurrentValue;
            float minimum = Mathf.Abs(-currentValue);
            int result = 0;
            for (int i = 1; i <= _ticks; i++)
            {
                float distance = Mathf.Abs(_snapOffset * i - currentValue);
                // Strict comparison keeps the lower index on a tie. Example with step 1/3 and
                // value 0.4: distances are 0.4, 0.067, 0.267 and 0.6, so the result is 1.
                if (distance < minimum)
                {
                    minimum = distance;
                    result = i;
                }
            }
            return result;
        }
    }
}
