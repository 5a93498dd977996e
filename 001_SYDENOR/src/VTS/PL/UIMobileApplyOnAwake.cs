/*
 * Applies alternative layout values on phones, and optionally on tablets, once when the component
 * wakes. The abstract base first runs the subclass's OnAwake hook, so the subclass can cache its
 * layout component. It then calls Apply only if the device, or an editor preview mode, counts as
 * mobile, or as tablet when _alsoApplyOnTablet is set. One subclass overwrites a layout group's
 * padding and spacing; the other overwrites LayoutElement sizes.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public abstract class UIMobileApplyOnAwake : MonoBehaviour
    {
        [SerializeField]
        private bool _alsoApplyOnTablet;

        private bool IsTablet => AppInfos.IsTablet || (VTSInfos.Editor && (VTSPlayer.Instance.IsTabletPreview || VTSPlayer.Instance.IsIPadPreview));
        private bool IsMobile => AppInfos.MobileDevice || AppInfos.IsSmartphone || (VTSInfos.Editor && VTSPlayer.Instance.IsMobilePreview);

        public abstract void Apply();

        private void Awake()
        {
            // OnAwake must run before Apply: both subclasses fetch here the component that Apply
            // writes to, and without it Apply would hit a null reference.
            OnAwake();
            if (IsMobile || (_alsoApplyOnTablet && IsTablet))
            {
                Apply();
            }
        }

        protected virtual void OnAwake() { }
    }

    [RequireComponent(typeof(UnityEngine.UI.HorizontalOrVerticalLayoutGroup))]
    public class UIMobileLayoutGroupResize : UIMobileApplyOnAwake
    {
        private UnityEngine.UI.HorizontalOrVerticalLayoutGroup _layout = null;

        [SerializeField]
        private RectOffset _padding;

        [SerializeField]
        private float _spacing;

        protected override void OnAwake()
        {
            _layout = transform.GetComponent<UnityEngine.UI.HorizontalOrVerticalLayoutGroup>();
        }

        public override void Apply()
        {
            _layout.padding = _padding;
            _layout.spacing = _spacing;
        }

    }

    [RequireComponent(typeof(UnityEngine.UI.LayoutElement))]
    public class UIMobileLayoutResize : UIMobileApplyOnAwake
    {
        private UnityEngine.UI.LayoutElement _layout = null;
        [SerializeField]
        private float _minWidth = -1;

        [SerializeField]
        private float _minHeight = -1;

        [SerializeField]
        private float _preferredWidth = -1;

        [SerializeField]
        private float _preferredHeight = -1;

        protected override void OnAwake()
        {
            _layout = transform.GetComponent<UnityEngine.UI.LayoutElement>();
        }

        /// <summary>
        /// A negative value, such as the -1 default, leaves that LayoutElement size untouched; zero
        /// or more replaces it. Example: _preferredWidth 300 with the other three at -1 changes
        /// only preferredWidth.
        /// </summary>
        public override void Apply()
        {
            if (_preferredWidth >= 0)
                _layout.preferredWidth = _preferredWidth;
            if (_preferredHeight >= 0)
                _layout.preferredHeight = _preferredHeight;
            if (_minWidth >= 0)
                _layout.minWidth = _minWidth;
            if (_minHeight >= 0)
                _layout.minHeight = _minHeight;
        }

    }

}
