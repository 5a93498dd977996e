/*
 * Queries disk space through native functions from a WinDiskUtils library, for the drive that
 * holds the VTS directory. Each query resolves the drive root, for example C:\ on Windows. It
 * passes that root as a StringBuilder, or passes null when the root is empty.
 */
using SYDENOR.VTS;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    public class DiskUtils : MonoBehaviour
    {
        [DllImport("WinDiskUtils")]
        private static extern int getAvailableDiskSpace(StringBuilder drive);
        [DllImport("WinDiskUtils")]
        private static extern int getTotalDiskSpace(StringBuilder drive);
        [DllImport("WinDiskUtils")]
        private static extern int getBusyDiskSpace(StringBuilder drive);


        public static int GetAvailableSpace() //In Mb
        {
            string drive = GetDrive();
            return getAvailableDiskSpace(string.IsNullOrEmpty(drive) ? null : new StringBuilder(drive));
        }

        public static int GetTotalSpace()//In Mb
        {
            string drive = GetDrive();
            return getTotalDiskSpace(string.IsNullOrEmpty(drive) ? null : new StringBuilder(drive));
        }

        public static int GetBusySpace()//In Mb
        {
            string drive = GetDrive();
            return getBusyDiskSpace(string.IsNullOrEmpty(drive) ? null : new StringBuilder(drive));
        }

        public static string GetDrive()
        {
            // FullName makes the path absolute before its root is taken, so a relative
            // VtsDirectory still resolves to its drive.
            return Path.GetPathRoot(new DirectoryInfo(VTSPaths.VtsDirectory).FullName);
        }
    }
}
