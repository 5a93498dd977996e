/*
 * Switches two groups of objects on or off depending on whether the screen's width-to-height ratio
 * is below _ratio. The check runs at start and whenever the resolution changes.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UIDisplayIfUnderRatio : MonoBehaviour
    {
        [SerializeField] private float _ratio = 1.5f;
        [SerializeField] private GameObject[] _hideIfNarrowed;
        [SerializeField] private GameObject[] _activeIfNarrowed;

        private void Start()
        {
            PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged += Check;

            Check();
        }

        private void Check()
        {
            bool narrowed = IsNarrowed();

            foreach (var obj in _hideIfNarrowed)
            {
                obj.SetActive(!narrowed);
            }

            foreach (var obj in _activeIfNarrowed)
            {
                obj.SetActive(narrowed);
            }
        }

        private bool IsNarrowed()
        {
            // With the default 1.5, 1920×1080 (1.78) is not narrowed, while 1080×1920 (0.56) is.
            return ((float) Screen.width / (float) Screen.height) < _ratio;
        }

        private void OnDestroy()
        {
            // Unsubscribes only while the singleton still exists.
            if (PersistentSingleton<UnityPersistent>.Exists)
            {
                PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged -= Check;
            }
        }
    }
}
