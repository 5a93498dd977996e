using System;
using System.Runtime.InteropServices;

namespace SYDENOR
{
    /// <summary>
    /// Calls on the application's own window through the Windows API (user32). On other systems
    /// there is no such window and the calls only log.
    /// </summary>
    public static class WindowsUtils
    {
        private const byte VK_MENU = 0x12;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr User32GetActiveWindow();

        [DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern bool User32SetWindowText(IntPtr hWnd, string text);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool User32SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void User32KeybdEvent(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);

        /// <summary>
        /// Handle of the window that has the focus, IntPtr.Zero when there is none.
        /// </summary>
        public static IntPtr GetActiveWindow()
        {
            if (!OperatingSystem.IsWindows())
                return IntPtr.Zero;
            return User32GetActiveWindow();
        }

        /// <summary>
        /// Sets the title of the active window.
        /// </summary>
        public static void SetWindowName(string name)
        {
            if (!OperatingSystem.IsWindows())
            {
                Utils.Log("Window name: " + name);
                return;
            }

            IntPtr window = User32GetActiveWindow();
            if (window != IntPtr.Zero)
                User32SetWindowText(window, name);
        }

        /// <summary>
        /// Brings the window to the front. Windows refuses SetForegroundWindow to a process that
        /// has not received the last input, so an Alt key press is sent around the call, as an
        /// Alt+Tab would.
        /// </summary>
        public static void SetForegroundWindowAltTab(IntPtr window)
        {
            if (!OperatingSystem.IsWindows() || window == IntPtr.Zero)
                return;

            User32KeybdEvent(VK_MENU, 0, 0, UIntPtr.Zero);
            User32SetForegroundWindow(window);
            User32KeybdEvent(VK_MENU, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
