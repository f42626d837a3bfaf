/*
 * Declares the Windows GetVolumeInformation import and the VolumeQuotas bit of the file system
 * flags it returns, so a caller can test whether a volume reports quota support.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Сведения о томе диска (kernel32).
    /// </summary>
    public static class SystemTools
    {
        [Flags]
        public enum FileSystemFeature : uint
        {
            VolumeQuotas = 0x20
        }

        /// <summary>
        /// The call returns false on failure, and because SetLastError is set the Win32 error can
        /// then be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out FileSystemFeature fileSystemFlags,
            StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);
    }
}
