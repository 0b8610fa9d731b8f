using System.Diagnostics;

namespace Lordatec.Framework.Common.FileAccess;

/// <summary>
/// Contains all file methods used within 3PA. This class defines static properties
/// for the file functions. Because of this, alternate implementations can be assigned
/// in order to create unit tests very easily.
/// </summary>
public static class SystemFile
{
	/// <summary>
	/// Gets or sets the safe file exists function. 
	/// </summary>
	public static Func<string, bool> SafeFileExists { get; set; } = FileSystemHelper.SafeFileExists;

	/// <summary>
	/// Gets or sets the safe file not exists function. 
	/// </summary>
	public static Func<string, bool> SafeFileNotExists { get; set; } = FileSystemHelper.SafeFileNotExists;

	/// <summary>
	/// Gets or sets the function to delete a file if it exists. This path will be manipulated before to
	/// avoids long paths.
	/// </summary>
	public static Action<string> DeleteFileIfExisting { get; set; } = FileSystemHelper.DeleteFileIfExisting;

	/// <summary>
	/// Gets or sets the function to delete a directory if it exists.
	/// </summary>
	public static Action<string> DeleteDirectoryIfExisting { get; set; } = FileSystemHelper.DeleteDirectoryIfExisting;

	/// <summary>
	/// Gets or sets the safe directory exists function.
	/// </summary>
	public static Func<string, bool> SafeDirectoryExists { get; set; } = FileSystemHelper.SafeDirectoryExists;

	/// <summary>
	/// Gets or sets the safe directory not exists function.
	/// </summary>
	public static Func<string, bool> SafeDirectoryNotExists { get; set; } = FileSystemHelper.SafeDirectoryNotExists;

	/// <summary>
	/// Gets or sets the safe ensure directory function.
	/// </summary>
	public static Action<string> EnsureDirectory { get; set; } = FileSystemHelper.EnsureDirectory;

	/// <summary>
	/// Gets or sets the enumerate file system entries method.
	/// </summary>
	public static Func<string, string, IEnumerable<string>> EnumerateFileSystemEntries { get; set; } = Directory.EnumerateFileSystemEntries;

	/// <summary>
	/// Gets or sets the enumerate files method.
	/// </summary>
	public static Func<string, string, SearchOption, IEnumerable<string>> EnumerateFiles { get; set; } = Directory.EnumerateFiles;

	/// <summary>
	/// Gets or sets the write all text function.
	/// </summary>
	public static Action<string, string> WriteAllText { get; set; } = File.WriteAllText;

	/// <summary>
	/// Gets or sets the write all lines function.
	/// </summary>
	public static Action<string, IEnumerable<string>> WriteAllLines { get; set; } = File.WriteAllLines;

	/// <summary>
	/// Gets or sets the write all bytes function.
	/// </summary>
	public static Action<string, byte[]> WriteAllBytes { get; set; } = File.WriteAllBytes;

	/// <summary>
	/// Gets or sets the function to check if a file exists.
	/// </summary>
	public static Func<string, bool> Exists { get; set; } = File.Exists;

	/// <summary>
	/// Gets or sets the function to copy a file.
	/// </summary>
	public static Action<string, string> Copy { get; set; } = File.Copy;

	/// <summary>
	/// Gets or sets the function to move a file.
	/// </summary>
	/// <value>
	/// The move file.
	/// </value>
	public static Action<string, string, bool> MoveFile { get; set; } = File.Move;

	/// <summary>
	/// Gets the shortcut destination using WinAPI.
	/// </summary>
	public static Func<string, string> GetShortcutDestination { get; set; } = FileSystemHelper.GetShortcutDestination;

	/// <summary>
	/// Gets the shortcut arguments using WinAPI.
	/// </summary>
	public static Func<string, string> GetShortcutArguments { get; set; } = FileSystemHelper.GetShortcutArguments;

	/// <summary>
	/// Gets the shortcut target using WinAPI.
	/// </summary>
	public static Func<string, string> GetShortcutTarget { get; set; } = FileSystemHelper.GetShortcutTarget;

	/// <summary>
	/// Gets or sets the open read method.
	/// </summary>
	public static Func<string, Stream> OpenRead { get; set; } = File.OpenRead;

	/// <summary>
	/// Gets or sets the create method.
	/// </summary>
	public static Func<string, Stream> Create { get; set; } = File.Create;

	/// <summary>
	/// Gets or sets the open method.
	/// </summary>
	public static Func<string, FileMode, System.IO.FileAccess, FileShare, Stream> Open { get; set; } = File.Open;

	/// <summary>
	/// This is the delegate that the retry logic calls to open a file. Replacing it in a test also
	/// changes the behavior of OpenWithRetries and OpenStreamWithRetries.
	/// </summary>
	public static Func<string, FileStreamOptions, Stream> OpenStream { get; set; } = File.Open;

	/// <summary>
	/// Gets or sets the create text and returns a stream writer method.
	/// </summary>
	public static Func<string, StreamWriter> CreateText { get; set; } = File.CreateText;

	/// <summary>
	/// Gets or sets the create shortcut function.
	/// </summary>
	public static Action<string, string, string, string, string, bool> CreateShortcut { get; set; } = FileSystemHelper.CreateShortcut;

	/// <summary>
	/// Gets or sets the get version info method.
	/// </summary>
	public static Func<string, FileVersionInfo> GetVersionInfo { get; set; } = FileVersionInfo.GetVersionInfo;

	/// <summary>
	/// Gets or sets the routed directory for burneable media drives.
	/// </summary>
	public static Func<string, string> GetRoutedDirectoryIfBurnableDrive { get; set; } = FileSystemHelper.GetRoutedDirectoryIfBurnableDrive;

	/// <summary>
	/// Gets or sets the get files method.
	/// </summary>
	public static Func<string, string, SearchOption, string[]> GetFiles { get; set; } = Directory.GetFiles;

	/// <summary>
	/// Gets or sets the read all bytes method.
	/// </summary>
	public static Func<string, byte[]> ReadAllBytes = File.ReadAllBytes;

	/// <summary>
	/// Gets or sets the read all text method.
	/// </summary>
	public static Func<string, string> ReadAllText = File.ReadAllText;

	/// <summary>
	/// Gets or sets the read all lines method.
	/// </summary>
	public static Func<string, IEnumerable<string>> ReadLines = File.ReadLines;

	/// <summary>
	/// Gets or sets the read all lines method.
	/// </summary>
	public static Func<string, string[]> ReadAllLines = File.ReadAllLines;

	/// <summary>
	/// Gets or sets the open with retries method.
	/// </summary>
	public static Func<string, FileMode, System.IO.FileAccess, FileShare, Stream> OpenWithRetries { get; set; } = OpenWithRetriesInternal;

	/// <summary>
	/// Gets or sets the open with retries (new API version) method.
	/// </summary>
	public static Func<string, FileStreamOptions, Stream> OpenStreamWithRetries { get; set; } = OpenStreamWithRetriesInternal;

	/// <summary>
	/// Gets or sets the get file size method.
	/// </summary>
	public static Func<string, long> GetFileSize { get; set; } = DefaultGetFileSize;

	/// <summary>
	/// Move the source file system object to a new location. If the <paramref name="overwrite"/> is set to false, an <see cref="IOException"/> will be thrown,
	/// if a file system object already exists.
	/// </summary>
	/// <param name="source">Path to the source file system object.</param>
	/// <param name="destination">New path for source file system object.</param>
	/// <param name="overwrite">True if overwrite of existing destination files is required.</param>
	public static void Move(string source, string destination, bool overwrite = false) => MoveFile(source, destination, overwrite);

	/// <summary>
	/// Gets the internal open with retries implementation.
	/// </summary>
	private static Stream OpenWithRetriesInternal(string fileName, FileMode mode, System.IO.FileAccess access, FileShare share)
		=> OpenStreamWithRetriesInternal(fileName, new FileStreamOptions()
		{
			Mode = mode,
			Access = access,
			Share = share
		});

	/// <summary>
	/// FileInfo.Length throws for a missing file or a directory. It does not return 0.
	/// </summary>
	private static long DefaultGetFileSize(string path) => new FileInfo(path).Length;

	/// <summary>
	/// Gets the internal stream open with retries implementation.
	/// </summary>
	private static Stream OpenStreamWithRetriesInternal(string fileName, FileStreamOptions options)
	{
		var tries = 0;
		var random = new Random();

		while (true)
		{
			try
			{
				// The call goes through the swappable OpenStream property instead of File.Open, so
				// tests can simulate locked files.
				return OpenStream(fileName, options);
			}
			catch (FileNotFoundException)
			{
				// A missing file or directory is rethrown at once, because waiting cannot make it
				// appear. Both are IOException subtypes, so they must be caught before the
				// IOException handler.
				throw;
			}
			catch (DirectoryNotFoundException)
			{
				throw;
			}
			catch (IOException)
			{
				// Any other IOException, such as a sharing violation, is retried. The 101st
				// failure is rethrown.
				if (tries++ >= 100)
				{
					throw;
				}

				// The wait shrinks as the attempts grow: about 2000 ms after the first failure,
				// 1000 ms after the second, and 20 ms after the hundredth. A random 1 to 9 ms is
				// added to each wait. The total wait is roughly 10 seconds.
				Thread.Sleep(random.Next(1, 10) + (2000 / tries));
			}
		}
	}

	/// <summary>
	/// Reset all directory properties to the original values.
	/// </summary>
	public static void Reset()
	{
		// Every swappable member must be restored here. A member left out would keep a test double
		// after Reset is called.
		SafeFileExists = FileSystemHelper.SafeFileExists;
		SafeFileNotExists = FileSystemHelper.SafeFileNotExists;
		DeleteFileIfExisting = FileSystemHelper.DeleteFileIfExisting;
		DeleteDirectoryIfExisting = FileSystemHelper.DeleteDirectoryIfExisting;
		SafeDirectoryExists = FileSystemHelper.SafeDirectoryExists;
		SafeDirectoryNotExists = FileSystemHelper.SafeDirectoryNotExists;
		EnsureDirectory = FileSystemHelper.EnsureDirectory;
		EnumerateFileSystemEntries = Directory.EnumerateFileSystemEntries;
		EnumerateFiles = Directory.EnumerateFiles;
		WriteAllText = File.WriteAllText;
		WriteAllLines = File.WriteAllLines;
		WriteAllBytes = File.WriteAllBytes;
		Exists = File.Exists;
		Copy = File.Copy;
		MoveFile = File.Move;
		GetShortcutDestination = FileSystemHelper.GetShortcutDestination;
		GetShortcutArguments = FileSystemHelper.GetShortcutArguments;
		GetShortcutTarget = FileSystemHelper.GetShortcutTarget;
		OpenRead = File.OpenRead;
		Create = File.Create;
		CreateText = File.CreateText;
		Open = File.Open;
		OpenStream = File.Open;
		GetFiles = Directory.GetFiles;
		OpenWithRetries = OpenWithRetriesInternal;
		OpenStreamWithRetries = OpenStreamWithRetriesInternal;
		GetVersionInfo = FileVersionInfo.GetVersionInfo;
		CreateShortcut = FileSystemHelper.CreateShortcut;
		GetRoutedDirectoryIfBurnableDrive = FileSystemHelper.GetRoutedDirectoryIfBurnableDrive;
		ReadAllText = File.ReadAllText;
		ReadAllLines = File.ReadAllLines;
		ReadLines = File.ReadLines;
		ReadAllBytes = File.ReadAllBytes;
		GetFileSize = DefaultGetFileSize;
	}
}
