/*
 * Shows a media inline from a stored path and offers to open it fullscreen. When the path matches
 * no media, the panel hides itself and HasMedia stays false. Movies show only their preview and
 * open fullscreen through the play button, sounds keep the progression panel, and other media can
 * be enlarged when zoom is allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.PL.Medias
{
    public class UIPlayerMediaPanel : MonoBehaviour
	{
        public bool HasMedia => _media != null;

		[SerializeField]
		private UIMediaDisplayer _mediaDisplayer = null;
        [SerializeField]
        private Button _enlargeButton = null;
        [SerializeField]
        private Button _playButton = null;

        private MediaElement _media;
        /// <summary>
        /// Container the fullscreen window is created in, as given to Init.
        /// </summary>
        private Transform _zoomContainer;

		public void Init(StringData Media, bool allowZoom = false, Transform zoomContainer = null)
		{
			_media = MediaManager.Instance.GetMediaByPath(Media.Value);

			if (_media == null)
			{
				gameObject.SetActive(false);
				return;
			}

            _zoomContainer = zoomContainer;

            _mediaDisplayer.OnlyShowPreview = (_media.Type == EMediaType.Movie);

            _mediaDisplayer.Load(_media, OnMediaLoaded, true, false, true, true, .8f);

            // The progression panel, when present, is shown only for sounds.
            _mediaDisplayer.ProgressionPanel?.SetActive(_media.Type == EMediaType.Sound);

            if (_enlargeButton != null)
            {
                // Enlarge appears only without controller input, with zoom allowed, and for media
                // that is neither a sound nor a movie.
                _enlargeButton.SetActive(!AppInfos.useControllerInput && allowZoom && _media.Type != EMediaType.Sound && !(_media.Type == EMediaType.Movie));
                _enlargeButton.AddListener(ShowFullscreenMedia);
            }

            if (_playButton != null)
			{
                _playButton.SetActive(_media.Type == EMediaType.Movie);
                _playButton.AddListener(ShowFullscreenMedia);
            }
        }

        private void OnMediaLoaded()
        {
            // Once loaded, the progression panel is paused, if present.
            if (_mediaDisplayer.ProgressionPanel != null)
                _mediaDisplayer.ProgressionPanel.Pause();
        }

        private void ShowFullscreenMedia()
        {
            UIMediaDisplayerWindow.Show(_zoomContainer, _media);
        }
    }
}
