/*
 * Persistent singleton that polls the screen size every frame and raises OnScreenResolutionChanged
 * when the width or height differs from the last size seen.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UnityPersistent : PersistentSingleton<UnityPersistent>
    {
        public delegate void ScreenResolutionChangedEvent();

        public event ScreenResolutionChangedEvent OnScreenResolutionChanged = () => { };

        /// <summary>
        /// Initial size is read on the first frame, so only later changes raise the
        /// event.
        /// </summary>
        private int _lastWidth;
        private int _lastHeight;
        private bool _sizeRead;

        void Update()
        {
            if (!_sizeRead)
            {
                _lastWidth = Screen.width;
                _lastHeight = Screen.height;
                _sizeRead = true;
            }
            // The stored size is updated before the event is raised, so each change fires it once.
            if (_lastWidth != Screen.width || _lastHeight != Screen.height)
            {
                _lastWidth = Screen.width;
                _lastHeight = Screen.height;

                TriggerScreenResolutionChanged();
            }
        }

        /// <summary>
        /// Raises the event directly, without comparing sizes.
        /// </summary>
        public void TriggerScreenResolutionChanged()
        {
            OnScreenResolutionChanged();
        }
    }
}
