using UnityEngine;

namespace SYDENOR
{
    public class UnityPersistent : PersistentSingleton<UnityPersistent>
    {
        public delegate void ScreenResolutionChangedEvent();

        public event ScreenResolutionChangedEvent OnScreenResolutionChanged = () => { };

        /// <summary>
        /// Initial size is read when the instance is created, so only later changes raise the
        /// event.
        /// </summary>
        private int _lastWidth = Screen.width;
        private int _lastHeight = Screen.height;

        void Update()
        {
            if (_lastWidth != Screen.width || _lastHeight != Screen.height)
            {
                _lastWidth = Screen.width;
                _lastHeight = Screen.height;

                TriggerScreenResolutionChanged();
            }
        }

        /// <summary>
        /// Public so callers can raise the event without a real size change.
        /// </summary>
        public void TriggerScreenResolutionChanged()
        {
            OnScreenResolutionChanged();
        }
    }
}
