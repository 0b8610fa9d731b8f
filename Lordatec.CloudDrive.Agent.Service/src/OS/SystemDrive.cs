/*
 * Wraps DriveInfo behind ISystemDrive. The drive list comes from a settable delegate that can be
 * swapped and later restored with Reset.
 */
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.OS
{
    using System;
    using System.Linq;

    public static class SystemDrives
    {
        private static ISystemDrive[] GetDrives()
        {
            return DriveInfo.GetDrives().Select(d => new SystemDrive(d)).Cast<ISystemDrive>().ToArray();
        }

        /// <summary>
        /// Builds a drive from its name directly, without checking it against the list from GetAll.
        /// </summary>
        public static ISystemDrive Get(string driveName)
        {
            return new SystemDrive(new DriveInfo(driveName));
        }

        public static void Reset()
        {
            GetAll = GetDrives;
        }

        /// <summary>
        /// Defaults to querying DriveInfo.GetDrives afresh on each call.
        /// </summary>
        public static Func<ISystemDrive[]> GetAll { get; set; } = GetDrives;

        /// <summary>
        /// Each property reads the wrapped DriveInfo when accessed, so values reflect the drive at
        /// that moment and can throw if it is not ready.
        /// </summary>
        private class SystemDrive : ISystemDrive
        {
            private readonly DriveInfo _drive;

            public SystemDrive(DriveInfo drive)
            {
                _drive = drive;
            }

            public string Name => _drive.Name;

            public DriveType DriveType => _drive.DriveType;

            public string VolumeLabel => _drive.VolumeLabel;

            public long AvailableFreeSpace => _drive.AvailableFreeSpace;
        }
    }
}
