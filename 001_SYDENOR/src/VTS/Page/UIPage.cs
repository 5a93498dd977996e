/*
 * Base class for animated pages hosted by UIPageContainer. Start sets the exit delay and runs
 * BeginAnimation. Subclasses switch pages through the container singleton, which plays
 * CloseAnimation and waits DelayToQuit before destroying this page. AnimStartElement gives
 * subclasses a staggered entry animation.
 */
namespace SYDENOR.VTS.Page
{
    using System;

    using SYDENOR.VTS;
    using SYDENOR.VTS.Net;

    using UnityEngine;

    public abstract class UIPage : MonoBehaviour
    {
        private UIPageContainer _uiHomePageManager;

        /// <summary>
        /// Time in seconds before page deletion
        /// </summary>
        public float DelayToQuit { get; set; }

        /// <summary>
        /// Entry tween length in seconds, and a default vertical offset for subclasses.
        /// </summary>
        protected float _duration = 0.5f;
        protected float _direction = 50;

        public UIPageContainer UIHomePageManager
        {
            get
            {
                // Looked up once, then cached.
                if (this._uiHomePageManager == null)
                    this._uiHomePageManager = Singleton<UIPageContainer>.Instance;
                return this._uiHomePageManager;
            }
        }

        protected virtual void Start()
        {
            // If a subclass overrides Start without calling the base, DelayToQuit stays at 0 and
            // BeginAnimation is skipped.
            this.DelayToQuit = 0.75f;

            this.BeginAnimation();
        }

        protected virtual void BeginAnimation()
        { }

        public virtual void CloseAnimation()
        { }

        protected virtual void SwitchToThePage<T>() where T : UIPage
        {
            this.UIHomePageManager.SwitchToThePage<T>();
        }

        protected virtual void SwitchToThePage<T>(string prefabName) where T : UIPage
        {
            this.UIHomePageManager.SwitchToThePage<T>(prefabName);
        }

        protected void AnimStartElement(GameObject gameObject, float direction, float delay, Action _actionCallBack = null)
        {
            if (gameObject == null)
                return;

            // In OpenXR multi-player mode the element only fades in, without the slide or the
            // delay.
            if (AppInfos.OpenXR && VTSInfos.PlayerMulti)
            {
                gameObject.SetTransparent();
                Tweener.Begin(gameObject, this._duration)
                    .Opacity(1)
                    .Smooth()
                    .SetCallback(_actionCallBack);
                return;
            }

            // The element fades in while sliding from direction units off its resting Y back to
            // it. Example: a resting Y of 0 and direction 50 start it at 50 and end at 0, taking
            // the delay plus 0.5 s.
            float targetY = gameObject.GetComponent<RectTransform>().anchoredPosition.y;
            float sourceY = targetY + direction;

            gameObject.SetTransparent();
            gameObject.transform.SetLocalY(sourceY);

            Tweener.Begin(gameObject, this._duration)
                .SetDelay(delay)
                .AnchoredPositionY(targetY)
                .Visible()
                .Smooth()
                .SetCallback(_actionCallBack);
        }

        protected void AnimEndElement(GameObject gameobject, float direction, float delay, Action actionCallBack = null)
        {
            // Runs the callback at once, with no animation.
            actionCallBack?.Invoke();
        }
    }
}
