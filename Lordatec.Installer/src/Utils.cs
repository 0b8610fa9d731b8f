using System.IO;
using System.Linq;

namespace Lordatec.Installer
{
	/// <summary>
	/// Helpers for the bootstrapper's checks and the bundle builder.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Makes the "NAME=[NAME]" entry that hands a property's value on to a package or a deferred custom action.
		/// </summary>
		public static string MakePropertyString(string propertyName)
		{
			return $"{propertyName}=[{propertyName}]";
		}

		/// <summary>
		/// True when the directory does not exist or holds neither files nor folders.
		/// </summary>
		public static bool IsEmpty(string directory)
		{
			return !Directory.Exists(directory) || !Directory.EnumerateFileSystemEntries(directory).Any();
		}

		/// <summary>
		/// True when the drive of the path has at least the given number of bytes free.
		/// </summary>
		public static bool HasSufficientDiskSpace(string path, long requiredBytes)
		{
			return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace >= requiredBytes;
		}

		/// <summary>
		/// The path without trailing directory separators.
		/// </summary>
		public static string TrimEndPathSeparator(this string path)
		{
			return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}
	}
}
