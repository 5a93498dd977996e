/*
 * Returns the serial number of the volume holding the Windows system directory as a decimal
 * string, read through the Win32 GetVolumeInformation call, or an empty string when that call
 * returns zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace SYDENOR.SystemInfo
{
    public class SystemInfo
    {
        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer, uint VolumeNameSize, ref uint VolumeSerialNumber, ref uint MaximumComponentLength, ref uint FileSystemFlags, StringBuilder FileSystemNameBuffer, uint FileSystemNameSize);

        public static string GetUniqueHardwareIDMachine()
        {
            uint serialNum = 0;
            uint maxComponentLength = 0, fileSystemFlags = 0;
            StringBuilder sb1 = new StringBuilder(256);
            StringBuilder sb2 = new StringBuilder(256);
            // Path.GetPathRoot cuts the SystemRoot path down to its drive root. The two
            // 256-character buffers receive the volume and file system names, but the result uses
            // only serialNum.
            var retVal = GetVolumeInformation(Path.GetPathRoot(Environment.GetEnvironmentVariable("SystemRoot")), sb1, (uint)sb1.Capacity, ref serialNum, ref maxComponentLength, ref fileSystemFlags, sb2, (uint)sb2.Capacity);
            if (retVal == 0)
            {
                return String.Empty;
            }

            return serialNum.ToString();
        }
    }
}
