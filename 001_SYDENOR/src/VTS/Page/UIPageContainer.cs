/*
 * Hosts one UIPage at a time and swaps pages through a coroutine. The old page plays its close
 * animation, stays for its DelayToQuit and is destroyed. Only then is the new page instantiated,
 * fitted into this object and announced through onPageSwitch.
 */
namespace SYDENOR.VTS.Page
{
    using System;
    using System.Collections;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Networking;

    public class UIPageContainer : Singleton<UIPageContainer>
    {
        public UIPage CurrentPage { get; private set; }

        public Action<UIPage> onPageSwitch;

        /// <summary>
        /// Switching from one page to another
        /// </summary>
        public void SwitchToThePage<T>(string prefabName = null) where T : UIPage
        {
            this.StartCoroutine(this.DisplayPage<T>(prefabName));
        }

        private IEnumerator DisplayPage<T>(string prefabName) where T : UIPage
        {
            if (this.CurrentPage != null)
            {
                this.CurrentPage.CloseAnimation();

                // CurrentPage still refers to the old page during this wait.
                yield return new WaitForSeconds(this.CurrentPage.DelayToQuit);
                Destroy(this.CurrentPage.gameObject);
            }

            // Without a prefab name, the page is instantiated from its type alone.
            if (string.IsNullOrEmpty(prefabName))
            {
                this.CurrentPage = Prefabs.Instantiate<T>();
            }
            else
            {
                this.CurrentPage = Prefabs.Instantiate<T>(prefabName);
            }

            this.transform.AddChildNormalized(this.CurrentPage, true);
            this.CurrentPage.transform.FitParentRect();

            if (AppInfos.OpenXR && VTSInfos.PlayerMulti)
            {
                // In OpenXR multi-player mode the page's local rotation is reset.
                this.CurrentPage.transform.localRotation = Quaternion.identity;
            }

            this.onPageSwitch?.Invoke(this.CurrentPage);
        }
    }
}
