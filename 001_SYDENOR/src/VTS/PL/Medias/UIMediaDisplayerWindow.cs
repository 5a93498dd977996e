/*
 * Opens a media in a window: Show instantiates the prefab inside a container, fits it to that
 * container, calls Init and ties the window's lifetime to the container. Init sizes the window to
 * the media's aspect ratio and starts loading, with Open as the load callback. Open brings the
 * top-right panel in front, fades the window in and, for a movie, starts playback shortly after
 * the fade. Start hooks the close buttons to Close.
 */
using SYDENOR.VTS.PL.SP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.PL.Medias
{
    public partial class UIMediaDisplayerWindow : MonoBehaviour
    {
        public static UIMediaDisplayerWindow Show(Transform container, MediaElement media)
		{
            var displayer = Prefabs.Instantiate<UIMediaDisplayerWindow>();
            container.AddChildNormalized(displayer, true);
            displayer.transform.FitParentRect();

            displayer.Init(media);

            // adjust rotation if in VR
            if (ScenarioMain.Instance.Project.VRCompatible.Value)
            {
                // In VR-compatible projects the local rotation is reset so the window faces the
                // same way as its container.
                displayer.transform.localEulerAngles = Vector3.zero;
            }

            // The window is destroyed together with the container's GameObject.
            OnDestroyListener.DestroyWithOwner(displayer.gameObject, container.gameObject);

            return displayer;
		}

        //=========================================================================================
        
        [SerializeField]
        private RectTransform _content = null;

        [SerializeField]
        private AspectRatioFitter _container = null;
        [SerializeField]
        private UIMediaDisplayer _displayer = null;
        [SerializeField]
        private UIProgressionPanel _progressionPanel = null;

        [SerializeField]
        private Button _closeButton = null;
        [SerializeField]
        private Button[] _additionalCloseButtons = default;

        /// <summary>
        /// Fade-in duration in seconds.
        /// </summary>
        private const float ANIM_DURATION = 0.35f;

        private MediaElement _media;

        private void Start()
        {
            if (PersistentSingleton<VTSPlayer>.Instance.GetDevice() == EDevice.Smartphone)
            {
                _content.FitParentRect();
            }
            // The window starts transparent; Open fades it to visible.
            gameObject.SetTransparent();

            _closeButton.AddListener(Close);
            foreach (var btn in _additionalCloseButtons)
            {
                btn.AddListener(Close);
            }
        }

        public void Init(MediaElement media)
        {
            _media = media;

            // rectify ratio based on media
            if (_media.Type == EMediaType.Image || _media.Type == EMediaType.Movie)
            {
                // The loaded texture is preferred, then the preview; with neither, the fitter
                // keeps its ratio. Example: a 1920x1080 texture gives 1920 / 1080 = 1.78.
                var preview = _media.texture != null ? _media.texture : _media.preview;
                if (preview != null)
                {
                    _container.aspectRatio = (float)preview.width / preview.height;
                }
            }

            _displayer.Load(media, Open, true, false, true, true, .8f);
        }

        private void Open()
        {
            // The top-right panel is brought forward with a margin of the close button's width
            // plus 4.
            int margin = Mathf.RoundToInt(_closeButton.GetComponent<RectTransform>().rect.width);
            ScenarioMain.Instance.MoveTopRightPanelToFront(margin + 4);

            Tweener.Begin(gameObject, ANIM_DURATION).Visible()
                .SetCallback(() =>
                {
                    if (_media.Type == EMediaType.Movie)
                    {
                        // Invoke finds the method by its name, so renaming PlayMovie breaks this
                        // call without a compile error.
                        Invoke("PlayMovie", 0.1f);
                    }
                }
        );
        }

        private void PlayMovie()
        {
            _progressionPanel.Play();
        }
    }
}
