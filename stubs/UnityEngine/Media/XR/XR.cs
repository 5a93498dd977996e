// Stand-in for the Unity engine: UnityEngine.XR and UnityEngine.XR.Management, with no headset present.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.XR
{
    /// <summary>
    /// Settings of the XR display. No XR device is loaded.
    /// </summary>
    public static class XRSettings
    {
        public static float eyeTextureResolutionScale { get; set; } = 1f;

        /// <summary>
        /// Name of the loaded XR device, empty when none.
        /// </summary>
        public static string loadedDeviceName { get; private set; } = string.Empty;

        /// <summary>
        /// Asks for a device to be loaded; no XR device is available, so none is.
        /// </summary>
        public static void LoadDeviceByName(string deviceName)
        {
            Debug.LogWarning("XR device '" + deviceName + "' is not available");
        }
    }

    /// <summary>
    /// Kinds of input device, combined as flags.
    /// </summary>
    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        Right = 512
    }

    /// <summary>
    /// An input of a device, of a value type.
    /// </summary>
    public struct InputFeatureUsage<T>
    {
    }

    /// <summary>
    /// The usual inputs of XR controllers.
    /// </summary>
    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>();
    }

    /// <summary>
    /// An XR input device.
    /// </summary>
    public struct InputDevice
    {
        /// <summary>
        /// Reads an input; false when the device does not have it (no device has any here).
        /// </summary>
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            value = false;
            return false;
        }
    }

    /// <summary>
    /// The connected XR input devices: none.
    /// </summary>
    public static class InputDevices
    {
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
        {
            inputDevices.Clear();
        }
    }
}

namespace UnityEngine.XR.Management
{
    /// <summary>
    /// Starts an XR runtime.
    /// </summary>
    public class XRLoader : Object
    {
        /// <summary>
        /// The graphics APIs the runtime can draw with.
        /// </summary>
        public virtual List<GraphicsDeviceType> GetSupportedGraphicsDeviceTypes(bool deviceOnly)
        {
            return new List<GraphicsDeviceType>();
        }
    }

    /// <summary>
    /// Chooses and runs an XR loader. No loader is configured, so none ever becomes active.
    /// </summary>
    public class XRManagerSettings : Object
    {
        public XRLoader activeLoader { get; private set; }

        public bool isInitializationComplete { get; private set; }

        /// <summary>
        /// Tries the configured loaders in turn; with none configured, activeLoader stays null.
        /// </summary>
        public IEnumerator InitializeLoader()
        {
            activeLoader = null;
            isInitializationComplete = true;
            yield break;
        }

        public void StartSubsystems()
        {
        }

        public void DeinitializeLoader()
        {
            activeLoader = null;
            isInitializationComplete = false;
        }
    }

    /// <summary>
    /// The project's XR settings.
    /// </summary>
    public class XRGeneralSettings : Object
    {
        private static XRGeneralSettings _instance;

        public static XRGeneralSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XRGeneralSettings();
                    _instance.Manager = new XRManagerSettings();
                }
                return _instance;
            }
        }

        public XRManagerSettings Manager { get; set; }
    }
}
