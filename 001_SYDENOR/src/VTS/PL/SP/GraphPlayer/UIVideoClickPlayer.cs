/*
 * UI for an interactive media: a video or image with clickable zones laid over it. OnInit loads
 * the media, builds one zone per model zone and hooks up the buttons. Clicking a zone pauses
 * playback and triggers that zone's output, clicking the media itself pauses and opens a popup,
 * and the end of the video triggers the last output. The owning block keeps the selected choices
 * between executions, and Restore re-enables interaction when the block runs again.
 */
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    [RequireComponent(typeof(Button))]
    public class UIVideoClickPlayer : UIPlayerBlock<PlayerVideoClickBlock, VideoClickBlock>
    {
        #region Fields

        private const string ZONE_PREFAB_PATH = "UIVideoClickZonePlayer";
        [SerializeField]
        private RawImage _media;
        private UIVideoPlayer _videoPlayer;

        [SerializeField]
        private RectTransform _zonesContainer;
        private List<UIRelativePositionZone> _zones;

        [SerializeField]
        private Button _continueButton;
        private bool _paused = false;

        private UICustomPopup _dialog;

        private bool _focused = false;
        /// <summary>
        /// Set once the last output has fired or no media was found; Interrupt then destroys the UI
        /// even when the model keeps the media visible.
        /// </summary>
        private bool _canUnload = false;

        /// <summary>
        /// Both setters refresh the continue button, so its visibility follows changes in pause and
        /// focus.
        /// </summary>
        private bool Paused
        {
            get { return _paused; }
            set
            {
                _paused = value;
                CheckButtonDisplay();
            }
        }

        private bool Focused
        {
            set
            {
                _focused = value;
                CheckButtonDisplay();
            }
        }

        #endregion

        #region UIPlayerBlock overrides

        protected override void OnInit()
        {
            // Cleared on each creation, so the choices reset only when a new UI is built, not on
            // Restore.
            Block.AlreadySelectedChoices.Clear();

            _zones = new List<UIRelativePositionZone>();

            MediaElement element = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(Model.MediaElementRef);

            if (element == null)
            {
                // Missing media leaves at once through the last output, before any listeners,
                // zones or tracking are set up.
                _canUnload = true;
                Block.TriggerOutput(Model.Outputs.Count - 1);
                return;
            }

            _continueButton.AddListener(HandleOnContinueClicked);

            // Set up the interactive video
            if (element.Type == EMediaType.Movie)
            {
                StartCoroutine(InitVideo());
            }
            else
            {
                StartCoroutine(InitImage(element));
            }

            // Fail button
            _media.GetComponent<Button>().onClick.AddListener(HandleOnFailClick);

            // Zones and success
            for (int i = 0; i < Model.Zones.Count; i++)
            {
                // Copied on each iteration so that each listener captures its own zone index
                // rather than the shared loop variable.
                int index = i;

                UIRelativePositionZone zone = Prefabs.Instantiate<UIRelativePositionZone>(ZONE_PREFAB_PATH);

                zone.Init("", _zonesContainer, Model.Zones[index]);
                zone.GetOrAddComponent<Button>().onClick.AddListener(() => HandleOnZoneClick(index));

                _zones.Add(zone);
            }

            SetInteractable(true);

            TriggerInteraction("Enter Interactive Media: " + Model.Title.GetText(true).Value);
        }

        private IEnumerator InitImage(MediaElement element)
        {
            yield return PersistentSingleton<MediaManager>.Instance.LoadMedia(element);

            _media.texture = element.texture;
            _media.color = Color.white;

            _media.transform.FitParentRect();
            _media.SetAspectRatioFromTexture();
        }

        private IEnumerator InitVideo()
        {
            // Player init
            _videoPlayer = UIVideoPlayer.Create();
            _media.transform.AddChildNormalized(_videoPlayer.transform, true);
            _videoPlayer.transform.SetAsFirstSibling();

            PlayVideoParams options = new PlayVideoParams
            {
                path = MediaManager.GetMediaFile(Model.MediaElementRef.Value),
                onFinish = HandleOnVideoEnd,
                sound = !Model.MuteVideo
            };

            _videoPlayer.Init(options);

            //Wait for the video to be loaded to get its Ratio
            while (!_videoPlayer.VideoIsReady)
            {
                yield return new WaitForEndOfFrame();
            }
            _media.SetAspectRatio(_videoPlayer.Ratio);
        }

        public void Restore()
        {
            SetInteractable(true);

            // Playback resumes only when the model asks for auto restart; otherwise it stays
            // paused.
            if (Model.RestartAuto)
            {
                Play();
            }
        }

        // ---------------------------

        private void Update()
        {
            // Zones follow the video time only while the video is playing; in image mode they are
            // never refreshed here.
            if (_videoPlayer && !Paused)
            {
                RefreshZones();
            }
        }

        private void RefreshZones()
        {
            // -1 is passed as the time when there is no video player.
            float currentTime = -1;

            if (_videoPlayer)
            {
                currentTime = _videoPlayer.Time;
            }

            foreach (UIRelativePositionZone zone in _zones)
            {
                zone.UpdateTime(currentTime);
            }
        }

        // ---------------------------
        // UI events

        private void HandleOnContinueClicked()
        {
            // With an image, the continue button ends the block in the same way as the end of the
            // video.
            if (_videoPlayer)
            {
                Play();
            }
            else
            {
                HandleOnVideoEnd();
            }
        }

        private void CheckButtonDisplay()
        {
            // Needs ShowContinue and focus; it is then shown only while paused when there is a
            // video, and always when there is an image.
            bool displayContinue = Model.ShowContinue && _focused;
            displayContinue = displayContinue && (!_videoPlayer || _paused);
            _continueButton.gameObject.SetActive(displayContinue);
        }

        private void Play()
        {
            Paused = false;

            if (_videoPlayer)
            {
                _videoPlayer.Play();
            }
        }

        private void Pause()
        {
            Paused = true;

            if (_videoPlayer)
            {
                _videoPlayer.Pause();
            }
        }

        // ---------------------------
        // Tracking

        private void TriggerInteraction(string msg)
        {
            _sim.CurrentGame.AddScormInteraction(Block, new ListData(), "other", msg, "Interactive Media", Scorm.EInteractionType.other);
        }

        private void HandleOnZoneClick(int index)
        {
            // Hide zones if already selected
            if (Model.HideAlreadySelected)
            {
                if (Block.AlreadySelectedChoices.Contains(index))
                {
                    return;
                }

                int groupId = Model.Zones[index].GroupId;

                if (groupId < 0)
                {
                    Block.AlreadySelectedChoices.Add(index);
                }
                else
                {
                    for (int i = 0; i < Model.Zones.Count; i++)
                    {
                        if (Model.Zones[i].GroupId == groupId)
                        {
                            Block.AlreadySelectedChoices.Add(i);
                        }
                    }
                }
            }

            Pause();
            TriggerInteraction("Interactive Media choice: " + index);
            // The zone index is used directly as the output index.
            Block.TriggerOutput(index);
        }

        private void HandleOnFailClick()
        {
            SetInteractable(false);

            // The pause state from before the popup is kept, so closing the popup resumes only a
            // video that was playing.
            bool state = Paused;
            Pause();

            _dialog = Prefabs.Instantiate<UICustomPopup>("UIPopUp_VMatrix");
            _dialog.Init("V<i><size=17>matrix</size></i>", "There is no issue here", () =>
            {
                SetInteractable(true);

                if (!state)
                {
                    Play();
                }
            });
        }

        private void HandleOnVideoEnd()
        {
            _canUnload = true;
            Block.TriggerOutput(Model.Outputs.Count - 1);
        }

        // ---------------------------
        // Misc

        private void SetInteractable(bool interactable)
        {
            Focused = interactable;

            foreach (UIRelativePositionZone zone in _zones)
            {
                zone.gameObject.SetActive(interactable);
            }

            _media.GetComponent<Button>().interactable = interactable;

            if (interactable)
            {
                RefreshZones();
            }
        }

        public override void Interrupt()
        {
            // The UI is destroyed unless the model keeps the media visible and the block has not
            // finished; in that case it is only disabled, ready for a later Restore.
            if (!Model.KeepMediaVisible || _canUnload)
            {
                Destroy(gameObject);
            }
            else
            {
                SetInteractable(false);
            }
        }
        #endregion

        private void OnDestroy() {
            // Closes an open popup so that it does not outlive this UI.
            if (_dialog != null) {
                _dialog.Close();
            }
        }
    }
}
