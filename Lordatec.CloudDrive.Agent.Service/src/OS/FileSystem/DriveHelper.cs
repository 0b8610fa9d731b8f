/*
 * Finds the drive that holds a path and reports free space for it. Drive-letter paths are matched
 * against the known drives, while UNC paths fall back to the Win32 GetDiskFreeSpaceEx call.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem
{
    public static class DriveHelper
    {
        /// <summary>
        /// SetLastError is what makes Marshal.GetLastWin32Error meaningful after a failed call
        /// below.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
                                                      out long lpFreeBytesAvailable,
                                                      out ulong lpTotalNumberOfBytes,
                                                      out ulong lpTotalNumberOfFreeBytes);

        public static ISystemDrive? GetPathDrive(string path)
        {
            // Compares drive names with the path root case-insensitively, so "c:\data" matches
            // drive "C:\". GetAll may be replaced, so the drive list is whatever it currently
            // returns.
            return SystemDrives.GetAll().FirstOrDefault(d => d.Name.Equals(Path.GetPathRoot(path), StringComparison.InvariantCultureIgnoreCase));
        }

        public static long? GetFreeDiskSpace(string path, ILogger logger)
        {
            var drive = GetPathDrive(path);
            if (drive != null)
            {
                return drive.AvailableFreeSpace;
            }

            Uri uri;

            // Relative paths cannot be parsed as absolute URIs. They end here with a warning and
            // null.
            try
            {
                uri = new Uri(path);
            }
            catch (UriFormatException ex)
            {
                logger.WarnFormat(ex, "Wrong URI format for path: '{0}'", path);
                return null;
            }

            if (uri.IsUnc)
            {
                // Only the free bytes available to the calling user are returned, and the two
                // totals are discarded.
                if (GetDiskFreeSpaceEx(path, out var freeBytesAvailable, out _, out _))
                {
                    return freeBytesAvailable;
                }

                logger.WarnFormat("No drive information is available fo UNC path '{0}'. Error code: {1}", path, Marshal.GetLastWin32Error());
                return null;
            }

            logger.WarnFormat("No drive information is available for path '{0}'", path);
            return null;
        }
    }
}
