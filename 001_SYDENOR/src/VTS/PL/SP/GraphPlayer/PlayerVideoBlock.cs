/*
 * Plays one media as a full-screen video and waits for it to end. OnExecute builds a UI video
 * player under the simulation's ratio fitter and configures it from the media and the block
 * options. It hides the 3D scenery camera for non-VR projects and subscribes to the out-of-time
 * event, so a timeout stops playback. VideoEnd, passed as the player's finish callback, restores
 * the camera, destroys the player, unsubscribes and continues through output 0. Exit does the same
 * cleanup apart from the camera and does not continue.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerVideoBlock : GenericPlayerBlock<VideoBlock>
    {
        private UIVideoPlayer _uiVideoPlayer;

        public override void OnExecute()
        {
            MediaElement media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(Model.Video);

            // A path that resolves to no media skips playback and continues at once.
            if (media == null)
            {
                TriggerOutput(0);
                return;
            }

            _uiVideoPlayer = UIVideoPlayer.Create();
            _sim.RatioFitter.transform.AddChildNormalized(_uiVideoPlayer, true);
            _uiVideoPlayer.transform.localRotation = Quaternion.identity;

            // Volume is the media's own level scaled by the block's; e.g. 0.8 × 0.5 gives 0.4.
            PlayVideoParams options = new PlayVideoParams
            {
                path = PersistentSingleton<MediaManager>.Instance.GetPlatformRelativePath(media),
                onFinish = VideoEnd,
                sound = media.VideoAudio,
                volume = media.AudioVolume * Model.Volume,
                useBackground = true,
                allowReplay = Model.AllowReplay,
                allowPause = Model.AllowPause,
                allowSkip = Model.AllowSkip,
                allowProgressControl = Model.AllowProgress
            };

            _uiVideoPlayer.Init(options);

            // Enable video output on screen, but only if project is not VR compatible (video output would be double otherwise)
            if (!Model.Project.VRCompatible)
            {
                EnableSceneryCamera(false);
            }

            // Unsubscribed in both VideoEnd and Exit, so a later timeout cannot reach a destroyed
            // player.
            _sim.OnOutOfTime += StopVideo;
        }

        private void StopVideo()
        {
            _uiVideoPlayer.Stop();
        }

        public override void Exit()
        {
            if (_uiVideoPlayer != null)
            {
                _uiVideoPlayer.Dispose();
                Object.Destroy(_uiVideoPlayer.gameObject);
            }
            _uiVideoPlayer = null;
            _sim.OnOutOfTime -= StopVideo;

            base.Exit();
        }

        // ---------------------------------------------------
        // Event functions

        private void VideoEnd()
        {
            if (!Model.Project.VRCompatible)
            {
                EnableSceneryCamera(true);
            }

            if (_uiVideoPlayer != null)
            {
                _uiVideoPlayer.Dispose();
                Object.Destroy(_uiVideoPlayer.gameObject);
            }
            _uiVideoPlayer = null;
            // Don't need to stop the video on time out anymore
            _sim.OnOutOfTime -= StopVideo;
            TriggerOutput(0);
        }

        // ---------------------------------------------------
        // Utils

        /// <summary>
        /// So as to hide 3d scene if we don't need it (i.e. we play a video in 2D fullscreen).
        /// </summary>
        private void EnableSceneryCamera(bool enable)
        {
            var main = ScenarioMain.Instance;
            // While a preview is being recorded, the camera stays enabled whatever is requested.
            main.CurrentSceneryHandler.Camera.enabled = main.LaunchInfo.PreviewRecord || enable;
        }
    }
}
