/*
 * Shows a thumbnail for a media path or element in a target RawImage: previews or full textures
 * for images and movies, an animated GIF player for GIFs, and fixed icons for sounds, PDFs and
 * missing media. SetMedia(string) looks the path up in the media manager and hands off to
 * SetMedia(MediaElement). That method either shows a texture already in memory or starts a
 * coroutine on the engine runner to load one. ShowTexture and SetGif both raise OnValueChanged
 * with the current path, which ObservableMediaTexture relays to data binds. Awake records the
 * image's starting texture, color and visibility as defaults for when there is nothing to show.
 */
using ValneNix;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS.Medias
{
    public class UIMediaPreview : MonoBehaviour
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        /// <summary>
        /// When true, images show their preview; when false, they use the full media, which is what
        /// lets GIFs animate.
        /// </summary>
        [SerializeField]
        private bool _loadPreview = true;
        /// <summary>
        /// Tint applied whenever a real texture is shown; SetColor sets it.
        /// </summary>
        private Color _color = Color.white;

        public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

        [SerializeField]
        protected RawImage _targetImage;
        public RawImage TargetImage => _targetImage;

        public string MediaPath { get; private set; }
        public Texture LoadedTexture => _targetImage.texture;

        Coroutine _loadCoroutine;
        AnimatedGifPlayer _animatedGifPlayer;
        /// <summary>
        /// Texture the image had at Awake, shown for empty paths; it stays null when the image
        /// started inactive.
        /// </summary>
        private Texture _defaultTexture;
        private Color _defaultColor;
        /// <summary>
        /// True when the target image starts inactive; the image is then hidden again whenever it
        /// ends up with no texture.
        /// </summary>
        bool _disableIfNoTexture;

        MediaManager _mediaManager;

        protected virtual void Awake()
        {
            if (_targetImage != null)
            {
                _disableIfNoTexture = !_targetImage.gameObject.activeSelf;

                if (!_disableIfNoTexture)
                {
                    _defaultTexture = _targetImage.texture;
                }
                _defaultColor = _targetImage.color;
            }

            Init();
        }

        private void Init()
        {
            _mediaManager = MediaManager.Instance;
        }

        /// <summary>
        /// Cancels any running load and disables a GIF player before the lookup, so an older load
        /// cannot overwrite the new media. A null or empty path shows the defaults, and an unknown
        /// path shows the missing-media icon.
        /// </summary>
        public void SetMedia(string mediaPath)
        {
            // Covers calls that arrive before Awake has run.
            if (_mediaManager == null)
            {
                Init();
            }

            MediaPath = mediaPath;
            StopLoad();
            if (_animatedGifPlayer != null)
            {
                _animatedGifPlayer.enabled = false;
            }
            if (!string.IsNullOrEmpty(MediaPath))
            {
                var media = _mediaManager.GetMediaByPath(MediaPath);
                if (media == null)
                {
                    ShowTexture(EngineAssets.MissingMediaSquaredRaw);
                }
                else
                {
                    SetMedia(media);
                }
            }
            else
            {
                ShowTexture(null);
            }
        }

        public void SetColor(Color c) 
        {
            _color = c;
            if(_targetImage != null)
            {
                _targetImage.color = c;
            }
        }

        /// <summary>
        /// Null leaves everything as it was, including the path and any running load. Otherwise it
        /// shows what is already in memory and loads only when needed; for example, an image with
        /// _loadPreview true and a cached preview appears at once, while one without a preview is
        /// loaded in the background.
        /// </summary>
        public void SetMedia(MediaElement media)
        {
            if (media == null) {
                return;
            }

            MediaPath = media.Path.Value;
            StopLoad();

            if (_animatedGifPlayer != null)
            {
                _animatedGifPlayer.enabled = false;
            }

            switch (media.Type)
            {
                case EMediaType.Image:
                    if (_loadPreview)
                    {
                        if (media.preview != null)
                        {
                            ShowTexture(media.preview);
                        }
                        else
                        {
                            LoadAndSetTexture(media);
                        }
                    }
                    else
                    {
                        // A GIF needs its raw bytes to animate; without them it falls through to
                        // the texture or a load.
                        if (MediaManager.IsGif(media) && media.bytes != null)
                        {
                            SetGif(media);
                        }
                        else if (media.texture != null)
                        {
                            ShowTexture((Texture2D)media.texture);
                        }
                        else
                        {
                            LoadAndSetTexture(media);
                        }
                    }
                    break;

                case EMediaType.Movie:

                    if (media.preview != null)
                    {
                        ShowTexture(media.preview);
                    }
                    else
                    {
                        LoadAndSetTexture(media);
                    }
                    break;

                case EMediaType.Sound:

                    ShowTexture(EngineAssets.DefaultSoundTexture);
                    break;

                case EMediaType.PDF:

                    ShowTexture(EngineAssets.DefaultPDFTexture);
                    break;

                default:

                    ShowTexture(EngineAssets.MissingMediaRaw);
                    break;
            }
        }

        /// <summary>
        /// With no target image only the event is raised; otherwise alpha is set to 1 so the
        /// animation shows even if the image was transparent.
        /// </summary>
        private void SetGif(MediaElement mediaElement)
        {
            if (_targetImage == null)
            {
                OnValueChanged.Invoke(MediaPath);
                return;
            }

            _targetImage.color = _targetImage.color.SetAlpha(1);

            if (_animatedGifPlayer == null)
            {
                _animatedGifPlayer = _targetImage.gameObject.GetOrAddComponent<AnimatedGifPlayer>();
            }

            _animatedGifPlayer.enabled = true;
            _animatedGifPlayer.Init(mediaElement.bytes);
            _animatedGifPlayer.Play();

            OnValueChanged.Invoke(MediaPath);
        }

        /// <summary>
        /// Without a target image nothing is loaded, but the change event still fires.
        /// </summary>
        private void LoadAndSetTexture(MediaElement mediaElement)
        {
            if (_targetImage == null)
            {
                OnValueChanged.Invoke(MediaPath);
                return;
            }

            _loadCoroutine = VTSEngine.LaunchCoroutine(LoadAndSetTextureCoroutine(mediaElement));
        }

        /// <summary>
        /// Loads the preview or the full media, then shows the result, or the missing-media icon if
        /// no texture came back; types other than image and movie yield one frame and end with that
        /// icon.
        /// </summary>
        private IEnumerator LoadAndSetTextureCoroutine(MediaElement mediaElement)
        {
            Texture2D texture = null;
            switch (mediaElement.Type)
            {
                case EMediaType.Image:

                    if (_loadPreview)
                    {
                        yield return _mediaManager.LoadPreview(mediaElement);
                        texture = mediaElement.preview;
                    }
                    else
                    {
                        // load full media if not only preview; sometime, we need the full media since the preview cannot handle the correct thumbnail of image
                        // in gif case for instance
                        yield return _mediaManager.LoadMedia(mediaElement);
                        if (MediaManager.IsGif(mediaElement))
                        {
                            SetGif(mediaElement);
                        }
                        else
                        {
                            texture = (Texture2D)mediaElement.texture;
                        }
                    }
                    break;

                case EMediaType.Movie:

                    yield return _mediaManager.LoadPreview(mediaElement);
                    texture = mediaElement.preview;

                    break;

                default:
                    yield return null;
                    break;
            }

            if (texture != null)
            {
                ShowTexture(texture);
            }
            else
            {
                ShowTexture(EngineAssets.MissingMediaSquaredRaw);
            }

            // Cleared at the end so StopLoad has nothing to stop once the load is done.
            _loadCoroutine = null;
        }

        /// <summary>
        /// Null falls back to the texture and color from Awake, or to no texture, while a real
        /// texture gets the color from SetColor; example: an image that started inactive with no
        /// texture is hidden again when image is null.
        /// </summary>
        private void ShowTexture(Texture2D image)
        {
            if (_targetImage == null)
            {
                OnValueChanged.Invoke(MediaPath);
                return;
            }

            // Activated first; _disableIfNoTexture may hide it again below.
            _targetImage.SetActive(true);

            if (image != null)
            {
                SetMaskedTexture(image, false);
                _targetImage.color = _color;
            }
            else if (_defaultTexture != null)
            {
                SetMaskedTexture(_defaultTexture, true);
                _targetImage.color = _defaultColor;
            }
            else
            {
                _targetImage.texture = null;
                _targetImage.color = _defaultColor;
            }

            if (_disableIfNoTexture)
            {
                _targetImage.SetActive(_targetImage.texture != null);
            }

            OnValueChanged.Invoke(MediaPath);
        }

        /// <summary>
        /// A TextureMask or RoundMask on the image takes the texture instead of the RawImage, and
        /// only the plain case updates an AspectRatioFitter; the flag reaches only RoundMask and is
        /// true for default textures.
        /// </summary>
        void SetMaskedTexture(Texture texture, bool useRatioOverride)
        {
            if (_targetImage.TryGetComponent(out TextureMask textureMask))
            {
                textureMask.SetTexture(texture);
            }
            else if (_targetImage.TryGetComponent(out RoundMask roundMask))
            {
                roundMask.SetTexture(texture, useRatioOverride);
            }
            else
            {
                _targetImage.texture = texture;

                if (_targetImage.TryGetComponent<AspectRatioFitter>(out var ratioFitter))
                {
                    ratioFitter.SetAspectRatioFromTexture(_targetImage.texture);
                }
            }
        }

        private void OnDestroy()
        {
            StopLoad();
        }

        /// <summary>
        /// Checks that the engine exists first, since OnDestroy can call this after the engine is
        /// gone.
        /// </summary>
        public void StopLoad()
        {
            if (VTSEngine.Exists)
            {
                VTSEngine.Instance.StopCoroutineIfNotNull(ref _loadCoroutine);
            }
        }

        /// <summary>
        /// Adds or reuses an ObservableMediaTexture on this GameObject and binds it to source,
        /// two-way by default, so the source's path drives SetMedia and OnValueChanged reports
        /// changes back.
        /// </summary>
        public ValueDataBind<string> ValueDataBind(StringData source, EBindType type = EBindType.TwoWay)
        {
            var component = gameObject.GetOrAddComponent<ObservableMediaTexture>();
            var bind = new ValueDataBind<string>(source, component, type);
            component.AddBind(bind);

            return bind;
        }
    }
}
