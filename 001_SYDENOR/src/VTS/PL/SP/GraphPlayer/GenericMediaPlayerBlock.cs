/*
 * Base for player blocks that need media loaded before they go on. OnExecute asks the subclass for
 * media paths. When there are any, it starts two coroutines on the simulation object: one loads
 * each unloaded media in turn, and the other shows a loading spinner only if loading is still
 * running after two seconds. When the loop ends, or at once when the list is empty, the subclass's
 * OnAllMediasLoaded runs. Exit and the end of loading both stop the coroutines and hide the
 * spinner.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class GenericMediaPlayerBlock<B> : GenericPlayerBlock<B> where B : Block
    {
        #region Members

        private const float SECONDS_BEFORE_LOADING_APPEARS = 2f;

        private Coroutine _loadingDisplayCoroutine;
        private Coroutine _loadingCoroutine;
        #endregion
        #region GenericPlayerBlock overrides

        public override void OnExecute()
        {
            string[] mediaRefs = GetMediaRefs();

            if (mediaRefs.Length == 0)
            {
                OnAllMediasLoaded();
            }
            else
            {
                LoadMedias(mediaRefs);
            }
        }

        protected abstract string[] GetMediaRefs();
        #endregion

        protected abstract void OnAllMediasLoaded();

        // ---------------------------

        private void LoadMedias(string[] mediaList)
        {
            _loadingDisplayCoroutine = _sim.StartCoroutine(WaitSecondsBeforeLoading());
            _loadingCoroutine = _sim.StartCoroutine(LoadMedias_coroutine(mediaList));
        }

        private IEnumerator LoadMedias_coroutine(string[] mediaList)
        {
            foreach (string mediaRef in mediaList)
            {
                MediaElement media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(mediaRef);
                // Paths that resolve to no media, or to media that is already loaded, are skipped,
                // so a list made only of those finishes without waiting.
                if (media == null || media.IsLoaded)
                {
                    continue;
                }

                yield return PersistentSingleton<MediaManager>.Instance.LoadMedia(media);
            }

            // Stops the delayed spinner before it can appear, then hands control to the subclass.
            StopLoading();
            OnAllMediasLoaded();
        }

        public override void Exit()
        {
            base.Exit();
            StopLoading();
        }

        private IEnumerator WaitSecondsBeforeLoading() {
            yield return new WaitForSeconds(SECONDS_BEFORE_LOADING_APPEARS);
            _sim.DisplayLoadingSpinner(true);
        }

        private void StopLoading()
        {
            if (_loadingDisplayCoroutine != null)
            {
                _sim.StopCoroutine(_loadingDisplayCoroutine);
            }
            if (_loadingCoroutine != null)
            {
                _sim.StopCoroutine(_loadingCoroutine);
            }
            _sim.DisplayLoadingSpinner(false);
        }
    }
}
