/*
 * A Unity component that displays one media slot on a world-space canvas and keeps its transform,
 * size, aspect, background and video playback in step with the slot's settings. LoadAndInit is the
 * entry point: it reads the defaults from the slot source, creates the AspectRatioFitter, places
 * the canvas through Refresh, and then starts Load. Load hands the element to UIMediaDisplayer and
 * applies aspect, background and play mode once loading ends, or at once when the same element is
 * already shown. SetRaycastEnabled counts clickable requests and keeps the raycaster on while any
 * remain, and RefreshInteraction resets that count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS.SceneMedia
{
    public class SceneryMedia : MonoBehaviour
    {
        [SerializeField] private RawImage _backgroundImage;
        [SerializeField] private Medias.UIMediaDisplayer _mediaDisplayer;
      
        public Medias.UIMediaDisplayer Displayer => _mediaDisplayer;
   
        /// <summary>
        /// Assigned as soon as a load starts, before the displayer finishes, so a repeat request
        /// for the same element takes the immediate branch of Load.
        /// </summary>
        private Medias.MediaElement _loadedElement;
        public Medias.MediaElement LoadedElement => _loadedElement;

        [SerializeField] private Canvas _canvas;
        public Canvas Canvas => _canvas;

        [SerializeField] private GraphicRaycaster _graphicRaycaster;

        /// <summary>
        /// Number of outstanding clickable requests, never below zero.
        /// </summary>
        private int _clickableCount;

        /// <summary>
        /// Stored aspect reused by the short Load overload; it stays Enveloppe unless the source or
        /// SetAspect changes it.
        /// </summary>
        private EAspect _aspect = EAspect.Enveloppe;
        [SerializeField] UnityEngine.UI.Button _button;
        private AspectRatioFitter _aspectRatioFitter;
        private EBackgroundColor _backgroundColor;
        public UnityEngine.UI.Button Button => _button;
        /// <summary>
        /// Logical slot size as passed to SetSize, kept separately because the canvas itself is
        /// scaled.
        /// </summary>
        private Vector2 _size;
        public bool IsEmpty => _mediaDisplayer.IsEmpty;

        public Coroutine LoadAndInit(int slotId, MediaSlotLink source, MediaSlot slot)
        {
            _canvas.worldCamera = Camera.main;
            if (AppInfos.useControllerInput)
            {
                ManualXRControl.AddTrackedDeviceGraphicRaycaster(Canvas.gameObject);
            }

            // slot init
            name = "M" + (slotId + 1);
            bool hasSource = source != null;
            if (hasSource)
            {
                _aspect = source.Aspect;
                _backgroundColor = source.BackgroundColor;
            }

            // The fitter must exist before Load, because the load callback calls SetAspect, which
            // writes to it.
            _aspectRatioFitter = _mediaDisplayer.GetOrAddComponent<AspectRatioFitter>();

            Refresh(slot);

            // load media
            Medias.MediaElement mediaElement = hasSource ? PersistentSingleton<Medias.MediaManager>.Instance.GetMediaByPath(source.Media.Value) : null;

            // load media & initial states
            return Load(mediaElement, null);

        }

        public void Refresh(MediaSlot slot)
        {
            transform.localPosition = slot.Position.Value;
            transform.eulerAngles = slot.Rotation.Value;
            SetSize(slot.Size.Value);

        }

        public void SetSize(Vector2 size)
        {
            _size = size;
            // The canvas height is fixed at 720 units, with width following the aspect ratio, and
            // uniform scaling brings it to the requested world size; e.g. size (16, 9) gives
            // sizeDelta (1280, 720) and scale 9/720 = 0.0125, so 16 by 9 in world units.
            float ratio = size.x / size.y;

            var rectTransform = _canvas.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(720f * ratio, 720f);
            rectTransform.SetLocalScale( size.y / 720f);

        }

        public Vector2 GetSize()
        {
            return _size;
        }

        public Coroutine Load(Medias.MediaElement mediaElement, Action onLoaded = null)
        {
            // Uses the stored aspect and background with looping playback and a volume of -1.
            return Load(mediaElement, _aspect, _backgroundColor, EVideoPlayMode.Loop, -1, onLoaded);

        }

        public Coroutine Load(Medias.MediaElement mediaElement, EAspect aspect, EBackgroundColor color, EVideoPlayMode playMode = EVideoPlayMode.Once, float volume = -1, Action onLoaded = null, bool playWhenReady = true)
        {
            // A null element while nothing is loaded still passes this check, so clearing always
            // goes through the displayer.
            if (_loadedElement == null || _loadedElement != mediaElement)
            {
                _loadedElement = mediaElement;

                if(mediaElement!=null && mediaElement.Type == Medias.EMediaType.Movie)
                {
                    _mediaDisplayer.PlayWhenReady = playWhenReady;
                }

                return _mediaDisplayer.Load(mediaElement, () =>
                {
                    _mediaDisplayer.RawImage.color = Color.white;
                    _mediaDisplayer.gameObject.SetVisible(true);

                    SetAspect(aspect);
                    // A NoChange aspect also leaves the background untouched, whatever colour was
                    // asked for.
                    SetBackgroundColor((aspect == EAspect.NoChange) ? EBackgroundColor.NoChange : color);
                    SetVideoPlayMode(playMode);

                    onLoaded?.Invoke();
                }, loop: (playMode == EVideoPlayMode.Loop), volume: volume);
            }
            else
            {
                // The same element is already loaded, so settings are applied at once and onLoaded
                // runs synchronously; null is returned because no coroutine is started.
                SetAspect(aspect);
                SetBackgroundColor(color);
                SetVideoPlayMode(playMode);
                _mediaDisplayer.SetVolume(volume);

                onLoaded?.Invoke();

                return null;
            }
        }

        private void SetVideoPlayMode(EVideoPlayMode playMode)
        {
            if (_mediaDisplayer == null) { return;  }

            // Play-mode settings only apply to video content; images return here.
            if (!_mediaDisplayer.IsVideo) { return;  }

            if (playMode== EVideoPlayMode.Once)
            {
                // add callback
                _mediaDisplayer.OnVideoEnd = () =>
                {
                    // After a single play the slot unloads itself by loading null and is hidden.
                    Load(null);
                    _mediaDisplayer.gameObject.SetVisible(false);
                };
            }
            else
            {
                // remove callback
                _mediaDisplayer.OnVideoEnd = null;
            }

            _mediaDisplayer.SetVideoLoop(playMode == EVideoPlayMode.Loop);
        }

        public void SetAspect(EAspect aspect)
        {

            // The fitter gets the media's own ratio before its mode is set, so Preserve and
            // Enveloppe fit the real content shape.
            float ratio = _mediaDisplayer.GetRatio();
            _aspectRatioFitter.aspectRatio = ratio;

            switch (aspect)
            {
                case EAspect.Preserve: _aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent; break;
                case EAspect.Enveloppe: _aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent; break;
                case EAspect.Fit:
                    // Fit turns the fitter off and stretches the media to fill its parent,
                    // ignoring its ratio.
                    _aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.None; 
                    _mediaDisplayer.transform.FitParentRect();
                    break;
                // Returning before the store keeps the previous aspect for later short Load calls.
                case EAspect.NoChange: return;
            }

            _aspect = aspect;
        }

        public void SetBackgroundColor(EBackgroundColor backgroundColor)
        {
            // An empty displayer always gets a transparent background, and the stored colour is
            // not changed.
            if (_mediaDisplayer.IsEmpty)
            {
                _backgroundImage.color = Color.clear;
                return;
            }

            Color col;
            switch (backgroundColor)
            {
                case EBackgroundColor.Black: { col = Color.black; } break;
                case EBackgroundColor.White: { col = Color.white; } break;
                // NoChange keeps the current background color and stored value.
                case EBackgroundColor.NoChange: return;
                case EBackgroundColor.Alpha:
                // Alpha and any unlisted value both give a transparent background.
                default: { col = Color.clear; } break;
            }

            _backgroundImage.color = col;
            _backgroundColor = backgroundColor;
        }

        public void SetImage(Texture texture)
        {
            // The background is made transparent so only the displayed texture shows.
            _backgroundImage.texture = EngineAssets.TransparentSprite.texture;
            _mediaDisplayer.SetImage(texture);
        }

        public void SetRaycastEnabled(bool clickable)
        {

            if(clickable)
            {
                _clickableCount++;
            }
            else
            {
                // Clickable requests are counted: two enables and one disable leave a count of 1
                // and the raycaster on; extra disables stop at 0.
                _clickableCount = Mathf.Max(0, _clickableCount - 1);
            }

            if(_graphicRaycaster)
            {
                _graphicRaycaster.enabled = (_clickableCount >0);
            }

        }

        public void RefreshInteraction()
        {
            // The count is reset without touching the raycaster, which keeps its current enabled
            // state until the next SetRaycastEnabled call.
            _clickableCount = 0;


            Button.enabled = false;
            Button.RemoveAllListener();
        }

        public void SetPaused(bool pause)
        {
            Displayer.SetPaused(pause);
        }
    }
}
