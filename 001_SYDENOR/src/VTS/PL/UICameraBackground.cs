using UnityEngine;

namespace SYDENOR.VTS.PL
{
    /// <summary>
    /// Sets up the background camera for menus.
    /// </summary>
    public class UICameraBackground : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera = default;

        [SerializeField]
        private Color _colorWeb = Color.white, _colorOthers = Color.white;

        public Camera Camera => _camera;

        void Start()
        {
            // Force to disable on iOS 
            gameObject.SetActive(VTSInfos.Editor || (Singleton<SP.ScenarioMain>.Exists 
                && !Singleton<SP.ScenarioMain>.Instance.ActualVR) || !AppInfos.IOS);

            if (VTSInfos.Editor && !PersistentSingleton<VTSPlayer>.Instance.IsComputerPreview)
            {
                // The PP camera is the only one that renders the background in the edit UI
                _camera.cullingMask = 1 << 18;
            }
            else
            {
                _camera.backgroundColor = AppInfos.WebGL ? _colorWeb : _colorOthers;
            }
        }
    }
}
