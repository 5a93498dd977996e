/*
 * XR is started and stopped at runtime through the XR Management loader instead of at application
 * launch. StartXR is a coroutine and must be run with StartCoroutine, because it yields until
 * InitializeLoader finishes. Only after that does it start subsystems, log the supported graphics
 * APIs and set the eye texture scale. IsVRActif reports whether a loader is currently active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Rendering;
using UnityEngine.XR.Management;


namespace SYDENOR
{
    public class ManualXRControl
    {
        public static bool IsVRActif
        {
            get
            {
                // The null chain lets this return false rather than throw when XR settings or a
                // manager are absent.
                return XRGeneralSettings.Instance != null
                    && XRGeneralSettings.Instance.Manager != null
                    && XRGeneralSettings.Instance.Manager.activeLoader != null;
            }
        }

        public static IEnumerator StartXR()
        {
            Utils.Log("Initializing XR...");


            yield return XRGeneralSettings.Instance.Manager.InitializeLoader();


            // A null active loader after initialization means that no loader succeeded, so
            // subsystems are not started.
            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                Utils.LogError("Initializing XR Failed. Check Editor or Player log for details.");
            }
            else
            {
                Utils.Log("Starting XR...");
                XRGeneralSettings.Instance.Manager.StartSubsystems();
                Utils.Log("XR started.");


                if (XRGeneralSettings.Instance.Manager != null)
                {
                    Utils.Log($"isInitializationComplete : {XRGeneralSettings.Instance.Manager.isInitializationComplete}");
                }
                else
                {
                    Utils.Log("Manager is null");
                }


                if (XRGeneralSettings.Instance.Manager.activeLoader != null)
                {
                    List<GraphicsDeviceType> list = XRGeneralSettings.Instance.Manager.activeLoader.GetSupportedGraphicsDeviceTypes(deviceOnly: false);
                    string text = "Graphics Device supported : ";
                    foreach (GraphicsDeviceType item in list)
                    {
                        text += "\n";
                        text += item.ToString();
                    }
                    Utils.Log(text);

                    // Set SS Factor
                    XRSettings.eyeTextureResolutionScale = AppInfos.OpenXR ? 2.0f : 1.5f;
                }
                else
                {
                    Utils.Log("Loader is null");
                }
            }
        }

        public static void StopXR()
        {
            // Under OpenXR this returns at once, so the loader stays initialized.
            if (AppInfos.OpenXR) return;
            Utils.Log("Stopping XR...");
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
            Utils.Log("XR stopped completely.");
        }

        public static void Update()
        {
        }

        public static void AddTrackedDeviceGraphicRaycaster(GameObject obj)
        {
        }
    }
}
