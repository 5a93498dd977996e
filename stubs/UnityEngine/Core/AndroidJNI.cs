// Stand-in for the Unity engine: AndroidJNI, calls into the Java side of Android. Not on Android here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Java calls on Android. There is no Java machine here: a lookup finds nothing and a read gives 0.
    /// </summary>
    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => IntPtr.Zero;

        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;

        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
    }
}
