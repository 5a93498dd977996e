// Stand-in for the Unity engine: small types (TextAnchor, LayerMask, Random, UnityException, Caching, driven rect properties, Android permissions, Assertions, Profiler).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Where content sits in its box.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    /// <summary>
    /// A set of layers, as a bit mask.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly List<string> _layerNames = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        /// <summary>
        /// Index of the named layer: the engine's built-in layers keep their index, any other name gets
        /// the next free index from 8 up when first asked for (the project's layer settings are not here);
        /// -1 once the 32 layers are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            var index = _layerNames.IndexOf(layerName);
            if (index >= 0)
            {
                return index;
            }
            if (_layerNames.Count >= 32)
            {
                return -1;
            }
            _layerNames.Add(layerName);
            return _layerNames.Count - 1;
        }
    }

    /// <summary>
    /// Random numbers.
    /// </summary>
    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>
        /// A whole number from min up to max, max excluded (min when max is not above it).
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : _random.Next(minInclusive, maxExclusive);
        }

        /// <summary>
        /// A number from min to max, both included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    /// <summary>
    /// An error raised by the engine.
    /// </summary>
    public class UnityException : Exception
    {
        internal UnityException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The cache of downloaded asset bundles; nothing is cached here.
    /// </summary>
    public static class Caching
    {
        public static bool ClearCache() => true;
    }

    /// <summary>
    /// Properties of a RectTransform that a layout component drives.
    /// </summary>
    [Flags]
    public enum DrivenTransformProperties
    {
        SizeDeltaX = 4096,
        SizeDeltaY = 8192
    }

    /// <summary>
    /// Records which RectTransform properties a component drives, so the editor locks them.
    /// Nothing is locked at run time; the record is only kept.
    /// </summary>
    public struct DrivenRectTransformTracker
    {
        private List<RectTransform> _driven;

        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            (_driven ??= new List<RectTransform>()).Add(rectTransform);
        }

        public void Clear()
        {
            _driven?.Clear();
        }
    }
}

namespace UnityEngine.Android
{
    /// <summary>
    /// Android permissions. Not on Android here: every permission counts as granted.
    /// </summary>
    public struct Permission
    {
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";

        public static bool HasUserAuthorizedPermission(string permission) => true;

        public static void RequestUserPermission(string permission)
        {
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Assertions; scripts import the namespace and call none of them.
    /// </summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>
    /// The profiler; scripts import the namespace and call none of it.
    /// </summary>
    public static class Profiler
    {
    }
}
