/*
 * A valid VR platform means any non-editor build under OpenXR, and otherwise only a mobile player
 * build on a smartphone.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;


namespace SYDENOR
{
    public static class VRUtils
    {
        public static bool IsValidVRPlatform
        {
            get
            {
                if (AppInfos.OpenXR) {
                    return !AppInfos.UnityEditor;
                }
                return !AppInfos.UnityEditor && AppInfos.PlayerMobile && AppInfos.IsSmartphone;
            }
        }
    }
}
