/*
 * Changes the show state of the window that has focus by passing mode unchanged as
 * ShowWindowAsync's nCmdShow; both calls come from user32, so this works on Windows only.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace SYDENOR{
    public class NativeMethods
    {
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern System.IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(System.IntPtr hWnd, int nCmdShow);

        public static void SetWindowMode(int mode)
        {
            ShowWindowAsync(GetForegroundWindow(), mode);
        }
    }
}
