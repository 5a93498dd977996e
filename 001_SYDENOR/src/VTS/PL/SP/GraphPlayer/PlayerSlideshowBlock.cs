/*
 * Shows a slideshow of image or colour slides with positioned subtitles, a page counter and
 * previous/next navigation by button, arrow key or timer. Each slide change cancels any pending
 * auto-advance and restarts the image-load coroutine. Moving past the last slide re-enables the
 * scenery camera and fires output 0. Transparent slide backgrounds turn the scenery camera on so
 * the scene shows through.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSlideshowBlock : PlayerBlockDisplayable<SlideshowBlock>
    {
    }

    public class UISlideshowPlayer : UIPlayerBlock<SlideshowBlock>
    {
        [SerializeField]
        Image _background;
        [SerializeField]
        RawImage _image;
        [SerializeField]
        UIMediaDisplayer _displayer;
        [SerializeField]
        TMP_Text _subtitleTop;
        [SerializeField]
        TMP_Text _subtitleCenter;
        [SerializeField]
        TMP_Text _subtitleBottom;
        [SerializeField]
        GameObject _buttonsBackground;
        [SerializeField]
        TMP_Text _slideCountLabel;
        /// <summary>
        /// Starts at -1 so the first Next() in OnInit shows slide 0.
        /// </summary>
        private int _currentSlideIndex = -1;
        private string _slideCountFormat;
        [SerializeField]
        Button _previousButton;
        [SerializeField]
        Button _nextButton;

        Coroutine _routineLoadImage;

        protected override void OnInit()
        {
            _previousButton.AddListener(Previous);

            _nextButton.AddListener(Next);
            // The next button fades in over half a second instead of appearing at once.
            _nextButton.gameObject.SetTransparent();
            Tweener.Begin(_nextButton.gameObject, 0.5f).Smooth(2f).Visible();

            // Zero-pads the counter to the width of the slide total: 12 slides gives format "00",
            // so slide 3 reads "03 / 12".
            int length = Model.Slides.Count.ToString().Length;
            _slideCountFormat = new string('0', length);
            Next();
        }

        void DisplayImage(int imageIndex)
        {
            // Cancels the previous slide's pending auto-advance so manual navigation is not
            // followed by an extra jump.
            CancelInvoke("Next");

            _currentSlideIndex = imageIndex;

            _slideCountLabel.text = (_currentSlideIndex + 1).ToString(_slideCountFormat) + " / " + Model.Slides.Count;
            _previousButton.interactable = (_currentSlideIndex > 0);

            var slide = Model.Slides[_currentSlideIndex];

            // Hides all three subtitle positions before showing the one this slide uses.
            _subtitleTop.GetParentGameObject().SetActive(false);
            _subtitleCenter.GetParentGameObject().SetActive(false);
            _subtitleBottom.GetParentGameObject().SetActive(false);

            TMP_Text subLabel = GetSubtitleLabel(slide);
            subLabel.GetParentGameObject().SetActive(true);
            subLabel.VariableTextBindOrHide(slide.Text, subLabel.GetParentGameObject());

            // The button background is shown only when the subtitle is not at the bottom.
            _buttonsBackground.SetActive(!_subtitleBottom.GetParentGameObject().activeSelf);

            // Auto-advance requires both AutoScroll and a positive duration in seconds.
            if (slide.AutoScroll.Value && slide.Duration.Value > 0)
                Invoke(nameof(Next), slide.Duration.Value);

            // Stops the previous load so an older slide cannot finish loading after a newer one.
            this.StopAndStartCoroutine(ref _routineLoadImage, SetSlide(slide));
        }

        TMP_Text GetSubtitleLabel(Slide slide)
        {
            switch (slide.TextAlignment)
            {
                case EVerticalAlignment.Top:
                    return _subtitleTop;

                case EVerticalAlignment.Middle:
                    return _subtitleCenter;

                // Any unrecognised alignment falls back to the bottom label.
                default:
                case EVerticalAlignment.Bottom:
                    return _subtitleBottom;
            }
        }

        void Previous()
        {
            if (_currentSlideIndex > 0)
            {
                DisplayImage(_currentSlideIndex - 1);
            }
        }

        /// <summary>
        /// On the last slide, Next ends the slideshow instead of moving.
        /// </summary>
        void Next()
        {
            if (_currentSlideIndex < Model.Slides.Count - 1)
            {
                DisplayImage(_currentSlideIndex + 1);
            }
            else
            {
                EnableSceneryCamera(true);
                Block.TriggerOutput(0);
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
                Previous();
            else if (Input.GetKeyDown(KeyCode.RightArrow))
                Next();
        }

        /// <summary>
        /// Restores the scenery camera and destroys this UI; no output is fired.
        /// </summary>
        public override void Interrupt()
        {
            _currentSlideIndex = 0;
            EnableSceneryCamera(true);
            Destroy(gameObject);
        }

        /// <summary>
        /// Loads the slide image if its media exists; otherwise the colour fills both the image and
        /// the background. Then it sets the camera and raycast blocking, and plays the slide's
        /// voice-over.
        /// </summary>
        IEnumerator SetSlide(Slide slide)
        {
            Color backgroundColor = slide.GetBackgroundColor();
            bool useTexture = false;

            if (!string.IsNullOrEmpty(slide.Image.Value))
            {
                MediaElement media = MediaManager.Instance.GetMediaByPath(slide.Image.Value);
                if (media != null)
                {
                    useTexture = true;
                    yield return _displayer.Load(media, null, true, false, true, true, 0.8f);
                }
            }
            if (useTexture == false)
            {
                _image.texture = null;
                _image.color = backgroundColor;
                _background.color = backgroundColor;
            }
            else
            {
                _image.color = Color.white;
                _background.color = backgroundColor;
            }

            bool backgroundIsTransparent = slide.BackgroundColor == Slide.EBackgroundColor.Alpha;
            EnableSceneryCamera(backgroundIsTransparent);
            // Blocks clicks unless the slide is a transparent colour slide, which lets clicks
            // reach the scene behind.
            _background.raycastTarget = _image.raycastTarget = useTexture || backgroundIsTransparent == false;

            VoiceOverPlayer.PlayVoice(gameObject, slide.Text, Model.SpeakerID);
        }

        private void EnableSceneryCamera(bool enable)
        {
            // Skipped under OpenXR; PreviewRecord keeps the camera on whatever enable is.
            if (AppInfos.OpenXR == false)
                _sim.CurrentSceneryHandler.Camera.enabled = _sim.LaunchInfo.PreviewRecord | enable;
        }
    }
}
