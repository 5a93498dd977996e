/*
 * A VRCamera subclass gives typed access to the shared camera singleton.
 */
using UnityEngine;


namespace SYDENOR
{
    public class OVRCamera : VRCamera
    {
        [SerializeField] Transform _trackedDeviceObj;
        [SerializeField] GameObject _leftControllerObj;
        [SerializeField] GameObject _rightControllerObj;

        public static OVRCamera OVRInstance
        {
            // The "as" cast yields null when the singleton instance is not an OVRCamera.
            get { return Singleton<VRCamera>.Instance as OVRCamera; }
        }

        public void TrackPosition(bool value)
        {
        }

        public void ShowControllers(bool value)
        {
        }
    }
}
