using System.Text.RegularExpressions;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.FileAccess;

/// <summary>
/// Defines common used extensions for windows paths.
/// </summary>
public static class PathStringExtension
{
	/// <summary>
	/// An array of characters which are not valid for use within path of a file.
	/// </summary>
	private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

	/// <summary>
	///  An array of characters which are not valid for use within the name of a file.
	/// </summary>
	private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

	/// <summary>
	/// Gets a value indicating whether the specified path string is a valid path.
	/// </summary>
	/// <param name="filePath">
	/// The path string to test.
	/// </param>
	/// <returns>
	/// True if the specified path string is valid for a file path, otherwise false.
	/// </returns>
	public static bool IsValidPath(this string filePath)
		=> string.IsNullOrEmpty(filePath) == false
			&& filePath.Any(c => InvalidPathChars.Contains(c)) == false
			&& filePath.Length < 260;

	/// <summary>
	/// Replaces the invalid file name chars of a specified file name.
	/// </summary>
	/// <param name="fileName">
	/// Name of the file.
	/// </param>
	/// <param name="replacement">
	/// The replacement character for invalid chars.
	/// </param>
	/// <returns>
	/// The generated file name.
	/// </returns>
	public static string? ReplaceInvalidFileNameChars(this string fileName, char replacement) => fileName.ReplaceInvalidChars(InvalidFileNameChars, replacement);

	/// <summary>
	/// Replaces the invalid path chars of a specified directory name.
	/// </summary>
	/// <param name="path">
	/// The path of the directory.
	/// </param>
	/// <param name="replacement">
	/// The replacement character for invalid chars.
	/// </param>
	/// <returns>
	/// The generated directory name.
	/// </returns>
	public static string? ReplaceInvalidPathChars(this string path, char replacement) => path.ReplaceInvalidChars(InvalidPathChars, replacement);

	/// <summary>
	/// Gets the next free path. First, the <paramref name="basePath"/> will be combined with the given <paramref name="subPathPattern"/>
	/// and the <paramref name="start"/>. If the path does not exist it will be used. If not, the <paramref name="start"/>
	/// will be incremented until a free path is found.
	/// </summary>
	/// <param name="basePath">The base path.</param>
	/// <param name="subPathPattern">The sub path pattern, e.g. an unique directory name pattern.</param>
	/// <param name="start">The start value for the increment.</param>
	/// <param name="usedPaths">List of paths considered as used (e.g. not existing yet).</param>
	/// <returns>
	/// The next free path combined by the <paramref name="basePath"/> and the <paramref name="subPathPattern"/>.
	/// </returns>
	public static string GetNextFreePath(this string basePath, string subPathPattern, int start, List<string>? usedPaths = null)
	{
		// Both arguments are checked before use, so a null pattern fails with an argument error
		// here and not inside string.Format.
		Check.ArgumentNotNull(basePath, nameof(basePath));
		Check.ArgumentNotNull(subPathPattern, nameof(subPathPattern));

		// The pattern takes the counter as placeholder {0}. For example, "Run_{0}" with start 3
		// gives "<base>\Run_3", and GetFullPath normalizes the result so it can be compared with
		// entries in usedPaths.
		var path = Path.GetFullPath(Path.Combine(basePath, string.Format(subPathPattern, start)));

		// A path counts as free only when SafeIsDirectoryEmpty reports it as empty and it is not
		// in usedPaths. The usedPaths match is an exact, case-sensitive string comparison against
		// the full path.
		while (FileSystemHelper.SafeIsDirectoryEmpty(path) is false || usedPaths?.Contains(path) == true)
		{
			start++;

			path = Path.GetFullPath(Path.Combine(basePath, string.Format(subPathPattern, start)));

			// The loop has no other upper bound. This check runs after each increment and stops
			// the search once the counter reaches int.MaxValue, before start++ can overflow.
			Check.State(start < int.MaxValue, "Could not get a free path with the base path {0} and pattern {1}", basePath, subPathPattern);
		}

		return path;
	}

	/// <summary>
	/// Makes the given file path unique, e.g. add an increment to the file name if it exists already.
	/// </summary>
	/// <param name="filePath">
	/// The file path to check.
	/// </param>
	/// <returns>
	/// The <paramref name="filePath" /> if the file does not exist yet, otherwise a new filePath with an additional increment in the file name.
	/// E.g. fileName_1.extension.
	/// </returns>
	public static string MakeUniquePath(this string filePath)
	{
		Check.ArgumentNotNullOrEmpty(filePath, nameof(filePath));

		// A path that does not exist yet is returned unchanged, so no counter is appended on the
		// first use.
		if (File.Exists(filePath) == false)
		{
			return filePath;
		}

		var directoryPath = Path.GetDirectoryName(filePath);
		var fileName = Path.GetFileNameWithoutExtension(filePath);
		var extension = Path.GetExtension(filePath);

		// A file name without an extension fails this check instead of getting a suffix, so
		// "C:\data\readme" throws once it exists.
		Check.State(!string.IsNullOrEmpty(directoryPath), "directoryPath");
		Check.State(!string.IsNullOrEmpty(extension), "extension");

		var counter = 1;
		while (true)
		{
			// Numbering starts at 1 and is placed before the extension. For example,
			// "C:\out\log.txt" becomes "C:\out\log_1.txt", then "log_2.txt", and so on.
			filePath = Path.Combine(directoryPath, $"{fileName}_{counter}{extension}");

			// The first probe uses File.Exists, while the counter loop uses SafeFileExists. The
			// loop runs until a name is free and has no upper bound.
			if (FileSystemHelper.SafeFileExists(filePath) == false)
			{
				break;
			}

			counter++;
		}

		return filePath;
	}

	/// <summary>
	/// Expands the environment variables in a string, but use always 32-Bit system paths.
	/// </summary>
	/// <param name="path">
	/// The path to expand.
	/// </param>
	/// <returns>
	/// The expanded path.
	/// </returns>
	public static string? ExpandEnvironmentVariablesAs32Bit(this string path)
	{
		if (path.IsNullOrEmpty())
		{
			return path;
		}

		// The replacement happens only in a 64-bit process and matches any letter case. For
		// example, "%ProgramFiles%\App" expands through %programfiles(x86)%.
		if (Environment.Is64BitProcess)
		{
			path = Regex.Replace(path, "%programfiles%", "%programfiles(x86)%", RegexOptions.IgnoreCase);
		}

		return Environment.ExpandEnvironmentVariables(path);
	}

	/// <summary>
	/// Gets a value indicating whether the current path string is a sub directory or file path of the specified potential parent path.
	/// </summary>
	/// <param name="path">The path string to test.</param>
	/// <param name="potentialParentPath">The potential parent path.</param>
	/// <returns>
	/// True if the specified path string is a child path, otherwise false.
	/// </returns>
	public static bool IsSubPathOf(this string path, string potentialParentPath)
	{
		// Null, blank or invalid input on either side returns false before GetFullPath is called,
		// so GetFullPath never sees input that would make it throw.
		if (path.IsNullOrWhitespace()
			|| potentialParentPath.IsNullOrWhitespace()
			|| path.IsValidPath() is false
			|| potentialParentPath.IsValidPath() is false)
		{
			return false;
		}

		path = Path.GetFullPath(path);
		potentialParentPath = Path.GetFullPath(potentialParentPath);

		// Both paths end with a separator before the prefix test. Without this, "C:\data2" would
		// count as under "C:\data". Because of this, a path is also a sub path of itself.
		if (path.Last() != Path.DirectorySeparatorChar)
		{
			path = $"{path}{Path.DirectorySeparatorChar}";
		}

		if (potentialParentPath.Last() != Path.DirectorySeparatorChar)
		{
			potentialParentPath = $"{potentialParentPath}{Path.DirectorySeparatorChar}";
		}

		// The comparison ignores case, so "C:\Data\x" is treated as under "c:\data".
		return path.StartsWith(potentialParentPath, StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Replace the invalid characters within the given <paramref name="source"/>.
	/// </summary>
	/// <param name="source">
	/// The source string.
	/// </param>
	/// <param name="invalidChars">
	/// The invalid characters to check.
	/// </param>
	/// <param name="replacement">
	/// The replacement for invalid chars.
	/// </param>
	/// <returns>
	/// The path string without use of the invalid chars.
	/// </returns>
	private static string? ReplaceInvalidChars(this string? source, char[] invalidChars, char replacement)
	{
		if (source is null)
		{
			return null;
		}

		// The replacement character must not itself be invalid. Otherwise the result would still
		// hold invalid characters.
		Check.Argument(invalidChars.Contains(replacement) == false, "replacement character '{0}' is not valid!", replacement);

		return new string(source
			.Select(c => invalidChars.Contains(c) ? replacement : c)
			.ToArray());
	}

	/// <summary>
	/// Removes trailing path separators from a path string.
	/// </summary>
	/// <param name="path">Path string to modify.</param>
	/// <returns>
	/// The path without trailing path separators.
	/// </returns>
	public static string? RemoveTrailingPathSeparators(this string path) => path?.TrimEnd(Path.DirectorySeparatorChar);

	/// <summary>
	/// Gets a value indicating whether the specified path string is the same path of another path.
	/// </summary>
	/// <param name="path">The path string to test.</param>
	/// <param name="anotherPath">
	/// The another path to test.
	/// </param>
	/// <returns>
	/// True if the specified path string is same path, otherwise false.
	/// </returns>
	public static bool IsSamePath(this string path, string anotherPath)
	{
		if (path.IsNullOrWhitespace()
			|| anotherPath.IsNullOrWhitespace()
			|| path.IsValidPath() is false
			|| anotherPath.IsValidPath() is false)
		{
			return false;
		}

		// Trailing separators are trimmed first, so "C:\a\" and "C:\a" compare as equal. Only the
		// current platform's separator character is trimmed.
		path = Path.GetFullPath(path.RemoveTrailingPathSeparators());
		anotherPath = Path.GetFullPath(anotherPath.RemoveTrailingPathSeparators());

		return string.Compare(path, anotherPath, StringComparison.InvariantCultureIgnoreCase) == 0;
	}

	/// <summary>
	/// Replaces path separator char by the project culture invariant path separator char.
	/// </summary>
	/// <param name="path">Path string.</param>
	/// <returns>
	/// Culture variant string.
	/// </returns>
	public static string? ToCultureVariantPath(this string path)
		=> Path.DirectorySeparatorChar != PathHelper.CultureDirectorySeparatorChar
			? path?.Replace(Path.DirectorySeparatorChar, PathHelper.CultureDirectorySeparatorChar) ?? string.Empty
			: path;

	/// <summary>
	/// Replaces culture invariant path separator char by the current path separator char.
	/// </summary>
	/// <param name="path">Culture variant path string</param>
	/// <returns>
	/// Culture invariant string.
	/// </returns>
	public static string? ToCultureInvariantPath(this string path)
		=> path?.Replace(PathHelper.CultureDirectorySeparatorChar, Path.DirectorySeparatorChar);
}
