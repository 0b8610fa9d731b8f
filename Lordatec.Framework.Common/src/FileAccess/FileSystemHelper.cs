namespace Lordatec.Framework.Common.FileAccess;

/// <summary>
/// File system functions behind <see cref="SystemFile"/>. The "Safe" queries never throw: a path
/// that cannot be read counts as not existing (and a directory that cannot be read as not empty).
/// </summary>
public static class FileSystemHelper
{
	public static bool SafeFileExists(string path)
	{
		try
		{
			return File.Exists(path);
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static bool SafeFileNotExists(string path) => !SafeFileExists(path);

	public static bool SafeDirectoryExists(string path)
	{
		try
		{
			return Directory.Exists(path);
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static bool SafeDirectoryNotExists(string path) => !SafeDirectoryExists(path);

	/// <summary>
	/// True for a directory without entries and for a path where no directory exists.
	/// </summary>
	public static bool SafeIsDirectoryEmpty(string path)
	{
		try
		{
			return !Directory.Exists(path) || !Directory.EnumerateFileSystemEntries(path).Any();
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static void DeleteFileIfExisting(string path)
	{
		if (File.Exists(path))
			File.Delete(path);
	}

	/// <summary>
	/// Deletes the directory with all its content.
	/// </summary>
	public static void DeleteDirectoryIfExisting(string path)
	{
		if (Directory.Exists(path))
			Directory.Delete(path, true);
	}

	/// <summary>
	/// Creates the directory and its parents unless they exist.
	/// </summary>
	public static void EnsureDirectory(string path)
	{
		Directory.CreateDirectory(path);
	}

	/// <summary>
	/// Path the shortcut (.lnk) points to. Windows only.
	/// </summary>
	public static string GetShortcutDestination(string shortcutPath) => (string)OpenShortcut(shortcutPath).TargetPath;

	/// <summary>
	/// Command line arguments of the shortcut (.lnk). Windows only.
	/// </summary>
	public static string GetShortcutArguments(string shortcutPath) => (string)OpenShortcut(shortcutPath).Arguments;

	/// <summary>
	/// What the shortcut (.lnk) runs: its destination followed by its arguments. Windows only.
	/// </summary>
	public static string GetShortcutTarget(string shortcutPath)
	{
		var shortcut = OpenShortcut(shortcutPath);
		var arguments = (string)shortcut.Arguments;
		return string.IsNullOrEmpty(arguments) ? (string)shortcut.TargetPath : $"\"{shortcut.TargetPath}\" {arguments}";
	}

	/// <summary>
	/// Writes a shortcut (.lnk). Windows only.
	/// </summary>
	/// <exception cref="IOException">The shortcut exists and <paramref name="overwrite"/> is false.</exception>
	public static void CreateShortcut(string shortcutPath, string targetPath, string arguments, string workingDirectory, string description, bool overwrite)
	{
		if (!overwrite && File.Exists(shortcutPath))
			throw new IOException("The shortcut exists already: " + shortcutPath);

		var shortcut = OpenShortcut(shortcutPath);
		shortcut.TargetPath = targetPath;
		shortcut.Arguments = arguments ?? string.Empty;
		shortcut.WorkingDirectory = workingDirectory ?? string.Empty;
		shortcut.Description = description ?? string.Empty;
		shortcut.Save();
	}

	/// <summary>
	/// Windows stages files for a CD/DVD drive in the user's CD burning folder: a path on such a
	/// drive is routed to the same relative path there. Any other path is returned unchanged.
	/// </summary>
	public static string GetRoutedDirectoryIfBurnableDrive(string path)
	{
		if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path) || !Path.IsPathFullyQualified(path))
			return path;

		var root = Path.GetPathRoot(path)!;
		var burnFolder = Environment.GetFolderPath(Environment.SpecialFolder.CDBurning);
		if (string.IsNullOrEmpty(burnFolder) || new DriveInfo(root).DriveType != DriveType.CDRom)
			return path;

		return Path.Combine(burnFolder, Path.GetRelativePath(root, path));
	}

	/// <summary>
	/// The shell's shortcut object (WScript.Shell), which reads an existing .lnk file or starts a new one.
	/// </summary>
	private static dynamic OpenShortcut(string shortcutPath)
	{
		Check.ArgumentNotNullOrEmpty(shortcutPath, nameof(shortcutPath));
		if (!OperatingSystem.IsWindows())
			throw new PlatformNotSupportedException("Shortcuts are supported on Windows only.");

		dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
		return shell.CreateShortcut(shortcutPath);
	}
}
