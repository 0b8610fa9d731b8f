/*
 * Abstracts a drive's name, type, volume label and available free space.
 */
namespace Lordatec.CloudDrive.Agent.Service.OS;

public interface ISystemDrive
{
	string Name { get; }
	DriveType DriveType { get; }
	string VolumeLabel { get; }
	long AvailableFreeSpace { get; }
}
