/*
 * Shows a background media looked up by its path and hides the displayer when the path matches no
 * media. Media already loaded is shown at once; otherwise a coroutine loads it first. The black
 * background follows its own flag whether or not a media was found.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.Medias
{
    public class UIBackgroundMedia : MonoBehaviour
    {
        [SerializeField]
        private UIMediaDisplayer _mediaDisplayer = null;
        [SerializeField]
        private Image _blackBackground = null;

        private MediaElement _media;

        public void SetMediaInfo(BackgroundMediaInfo mediaInfo)
        {
            _media = MediaManager.Instance.GetMediaByPath(mediaInfo.MediaReference.Value);

            if(_media != null)
            {
                _mediaDisplayer.gameObject.SetActive(true);
                if(_media.IsLoaded)
                {
                    _mediaDisplayer.SetImage(_media);
                }
                else
                {
                    StartCoroutine(LoadMedia());
                }
            }
            else
            {
                _mediaDisplayer.gameObject.SetActive(false);
            }

            _blackBackground.SetActive(mediaInfo.EnableBlackBackground.Value);
        }

        private IEnumerator LoadMedia()
        {
            // Kept locally so a SetMediaInfo call made during loading is not overwritten: the
            // media is shown only if it is still the current one.
            MediaElement media = _media;

            yield return MediaManager.Instance.LoadMedia(media);

            if(_media == media)
            {
                _mediaDisplayer.SetImage(_media);
            }
        }
    }
}
