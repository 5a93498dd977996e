/*
 * Fits the attached camera's viewport to the camera's own aspect ratio and centres it on the
 * screen with bars on two sides. It reapplies this whenever UnityPersistent reports a resolution
 * change. Awake subscribes and applies it once, and OnDestroy unsubscribes only while that
 * instance still exists.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(Camera))]
    public class CameraForceAspect : MonoBehaviour
    {
        private Camera _target;

        private void Awake()
        {
            _target = GetComponent<Camera>();
            UnityPersistent.Instance.OnScreenResolutionChanged += ForceAspect;
            ForceAspect();
        }

        private void OnDestroy()
        {
            UnityPersistent instance = UnityPersistent.Instance;
            if ((bool)instance)
            {
                instance.OnScreenResolutionChanged -= ForceAspect;
            }
        }

        public void ForceAspect()
        {
            if (_target == null)
            {
                _target = GetComponent<Camera>();
            }

            bool forceMobileRatio = false;
            float screenAspect = (float)Screen.width / (float)Screen.height;
            if (VTSPlayer.Exists)
            {
                forceMobileRatio = VTSPlayer.Instance.Project.ForceMobileRatio.Value;
            }

            // The camera's current aspect is the target ratio. On a mobile player, if the screen
            // is no wider than that ratio and the project does not force the mobile ratio, the
            // camera takes the screen ratio and fills the whole viewport.
            if (AppInfos.PlayerMobile && screenAspect <= _target.aspect && !forceMobileRatio)
            {
                _target.aspect = screenAspect;
                _target.rect = new Rect(0f, 0f, 1f, 1f);
                return;
            }

            // Example: a 1920x1080 screen (1.78) with a 4:3 camera (1.33) gives 1.33, so the width
            // becomes 0.75 and x becomes 0.125, which leaves equal bars on the left and right. A
            // ratio below 1 shrinks the height instead.
            float relativeAspect = screenAspect / _target.aspect;
            float viewportWidth = 1f;
            float viewportHeight = 1f;
            if (relativeAspect > 1f)
            {
                viewportWidth = 1f / relativeAspect;
            }
            else
            {
                viewportHeight = relativeAspect;
            }

            _target.rect = new Rect((1f - viewportWidth) / 2f, (1f - viewportHeight) / 2f, viewportWidth, viewportHeight);
        }
    }
}
