/*
 * Adds a pair of step buttons to a horizontal ScrollRect found among the object's children. Each
 * click moves the scroll position by a fixed pixel distance converted into the normalized range,
 * and after any change or enable a coroutine waits for the end of the frame, when layout has
 * updated, to show only the buttons that can still move the view. Children added through AddChild
 * are parented under the content and tracked in Childrens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIButtonScrollView : MonoBehaviour
    {
        [SerializeField]
        private Button _rightButton;

        [SerializeField]
        private Button _leftButton;

        [SerializeField]
        private Transform _content;

        /// <summary>
        /// Distance in pixels moved per button click.
        /// </summary>
        [SerializeField]
        private float _pixelStep = 50;

        public Transform Content => _content;

        public ScrollRect ScrollRect { get; private set; }
        public List<GameObject> Childrens { get; private set; }

        private void Awake()
        {
            Childrens = new List<GameObject>();
            ScrollRect = GetComponentInChildren<ScrollRect>();

            // Both buttons start hidden; the coroutine shows them once widths are known.
            _leftButton.gameObject.SetActive(false);
            _rightButton.gameObject.SetActive(false);

            _rightButton.AddListener(GoRight);
            _leftButton.AddListener(GoLeft);
        }

        private void OnEnable()
        {
            CheckButtonDisplay();
        }

        public void AddChild(GameObject child)
        {
            _content.AddChildNormalized(child);

            Childrens.Add(child);

            CheckButtonDisplay();
        }

        private void GoLeft()
        {
            float contentWidth = (_content.transform as RectTransform).GetRect().width;
            float displayWidth = (ScrollRect.transform as RectTransform).GetRect().width;
            // Converts pixels into normalized units over the scrollable overflow: content 600 wide
            // in a 400 wide view with a 50 pixel step gives 50 / 200 = 0.25.
            float pixelStep = _pixelStep / (contentWidth - displayWidth);

            ScrollRect.horizontalNormalizedPosition += pixelStep;

            // Clamping keeps the position in 0..1 whatever the step size.
            ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(ScrollRect.horizontalNormalizedPosition);

            CheckButtonDisplay();
        }

        private void GoRight()
        {
            float contentWidth = (_content.transform as RectTransform).GetRect().width;
            float displayWidth = (ScrollRect.transform as RectTransform).GetRect().width;
            float pixelStep = _pixelStep / (contentWidth - displayWidth);

            ScrollRect.horizontalNormalizedPosition -= pixelStep;

            ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(ScrollRect.horizontalNormalizedPosition);

            CheckButtonDisplay();
        }

        private void CheckButtonDisplay()
        {
            // Coroutines cannot start on an inactive object; OnEnable runs the check again when it
            // becomes active.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CheckButtonDisplay_coroutine());
            }
        }

        private IEnumerator CheckButtonDisplay_coroutine()
        {
            // Waiting until the end of the frame lets layout resize the content after children
            // were added, before widths are read.
            yield return new WaitForEndOfFrame();
            float contentWidth = (_content.transform as RectTransform).GetRect().width;
            float displayWidth = (ScrollRect.transform as RectTransform).GetRect().width;

            if (contentWidth < displayWidth)
            {
                _rightButton.gameObject.SetActive(false);
                _leftButton.gameObject.SetActive(false);
            }
            else
            {
                // Above 0.99 the left button is hidden and below 0.01 the right button is; when
                // the content is narrower than the view both stay hidden.
                if (ScrollRect.horizontalNormalizedPosition > 0.99f)
                {
                    _leftButton.gameObject.SetActive(false);
                }
                else
                {
                    _leftButton.gameObject.SetActive(true);
                }

                if (ScrollRect.horizontalNormalizedPosition < 0.01f)
                {
                    _rightButton.gameObject.SetActive(false);
                }
                else
                {
                    _rightButton.gameObject.SetActive(true);
                }
            }
        }
    }
}
