// Stand-in for the Unity engine: Input, KeyCode and touches. No device is attached: nothing is pressed.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keys of the keyboard and buttons of the mouse.
    /// </summary>
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        N = 110,
        Y = 121,
        Z = 122,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282,
        F11 = 292,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }

    /// <summary>
    /// A finger on the screen.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>
    /// Keyboard, mouse and touch state. No device is attached here: no key or button is pressed,
    /// the mouse stays at the lower left corner and there is no touch.
    /// </summary>
    public static class Input
    {
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => 0;
        public static Touch[] touches => Array.Empty<Touch>();

        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }
}
