/*
 * Decides whether a folder path may serve as a custom backup source. ValidateDataPath first
 * rejects local paths whose drive is missing, is not fixed, network or unknown, or is a mapped
 * network drive. It then applies the caller's two intersection checks and ends with a format
 * check, PathHelper for local paths and ValidateUncPath for UNC paths. CheckDataPathExists
 * separately requires the path to exist and shows a processing text while a UNC path is checked.
 * IsUncPath decides which branch each method takes.
 */
using System.IO;
using Lordatec.CloudDrive.Agent.Service.OS;
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;
using Lordatec.Framework;
using Lordatec.Framework.Validation;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public static class DataPathValidation
{
    public interface IValidateSourcePath
    {
        /// <summary>
        /// Is the <paramref name="sourcePath"/> a sub / parent path of another custom folder backup path?
        /// </summary>
        /// <param name="sourcePath">The path to validate.</param>
        /// <param name="backupUid">The backup to exclude from a validation, eg. because it represents the validated backup. If empty, no exclusion will be made.</param>
        bool IntersectsAnotherCustomFolderPath(string sourcePath, Guid? backupUid);

        /// <summary>
        /// Is the <paramref name="sourcePath"/> a sub path of a VistaSoft path?
        /// </summary>
        bool IntersectsVistaSoftPath(string sourcePath);
    }

    /// <summary>
    /// Returns the first error found, or null if the path passes. The drive is resolved only for
    /// non-UNC paths, so it stays null for UNC input.
    /// </summary>
    public static ErrorDescription? ValidateDataPath(
        string sourcePath, IValidateSourcePath validator, Guid? backupUid, bool localPathMustExist, out ISystemDrive? drive)
    {
        drive = null;
        if (!IsUncPath(sourcePath))
        {
            drive = DriveHelper.GetPathDrive(sourcePath);
            // The property pattern also rejects a null drive, so a drive that cannot be resolved
            // gets the same error as a removable or optical drive.
            if (drive is not { DriveType: DriveType.Fixed or DriveType.Network or DriveType.Unknown })
                return new ErrorDescription(string.Empty, MarkForNls.Nls["Path must belong to a fixed or network drive"]);

            // Don't allow local network drive paths
            if (drive.DriveType == DriveType.Network)
                return new ErrorDescription(string.Empty, MarkForNls.Nls["Network paths need to be defined in UNC format"]);
        }

        if (validator.IntersectsAnotherCustomFolderPath(sourcePath, backupUid))
            return new ErrorDescription(string.Empty, MarkForNls.Nls["Path must not be a sub path or a parent path of another custom folder path"]);

        if (validator.IntersectsVistaSoftPath(sourcePath))
            return new ErrorDescription(string.Empty, MarkForNls.Nls["The path must not contain any folders that are already backed up by VistaSoft"]);

        // localPathMustExist applies only to local paths. UNC paths are checked for syntax only,
        // and no network access happens here.
        return !IsUncPath(sourcePath) ? PathHelper.ValidateDirectoryPath(sourcePath, string.Empty, false, localPathMustExist)?.ErrorDescription : ValidateUncPath(sourcePath);
    }

	public static ErrorDescription? ValidateUncPath(string path)
	{
		// The path must have at least five characters, start with two backslashes, and have a
		// non-empty server name followed by a backslash that is not the last character. If another
		// backslash follows, the share segment before it must be non-empty. For \\s\x the
		// separator is at index 3 and nothing follows, so the result is true. For \\s\\x the next
		// backslash is at index 4, right after it, so the result is false. A missing separator
		// gives -1, which fails the pos1 <= 2 test.
		bool HasUncPathDelimiters()
		{
			if (path.Length < 5 || !path.StartsWith(@"\\"))
				return false;
			int pos1 = path.IndexOf(@"\", 2, StringComparison.InvariantCultureIgnoreCase);
			int pos2 = pos1;
			if (pos1 <= 2 || pos2 >= path.Length - 1)
				return false;
			if ((pos1 = path.IndexOf(@"\", pos2 + 1, StringComparison.InvariantCultureIgnoreCase)) < 0)
				return true;
			return pos1 > pos2 + 1;
		}

		try
		{
			// This is checked before the delimiters, so an overlong path reports the length error
			// even if its format is also bad.
			if (path.Length > 260)
				return new ErrorDescription(string.Empty, MarkForNls.Nls["Value must be a string with a maximum length of {0}."], 260);
			if (!HasUncPathDelimiters())
				return new ErrorDescription(string.Empty, MarkForNls.Nls["UNC path has bad format"]);
			var uri = new Uri(path, UriKind.Absolute);
            // After the delimiter check, Uri must still classify the path as UNC, and its path
            // must be non-empty once forward slashes are removed.
            if (!uri.IsUnc || uri.PathAndQuery.Replace(Path.AltDirectorySeparatorChar.ToString(), string.Empty).IsEmpty())
                return new ErrorDescription(string.Empty, MarkForNls.Nls["UNC path has bad format"]);
        }
		catch (FormatException)
		{
			return new ErrorDescription(string.Empty, MarkForNls.Nls["UNC path has bad format"]);
		}

		return null;
	}

    /// <summary>
    /// Unlike ValidateDataPath, this always requires the directory to exist. For UNC paths,
    /// Task.Yield lets the caller show the text before the validation runs synchronously. The
    /// finally block clears the text even if validation throws.
    /// </summary>
    public static async Task<ErrorDescription?> CheckDataPathExists(string dataPath, string memberName, Action<string?> setProcessingText, bool pathMustBeAbsolute = false)
    {
        if (IsUncPath(dataPath))
        {
            setProcessingText(MarkForNls.Nls["Checking network path..."]);
            await Task.Yield();
            try
            {
                return PathHelper.ValidateDirectoryPath(dataPath, memberName, pathMustBeAbsolute, true)?.ErrorDescription;
            }
            finally
            {
                setProcessingText(null);
                await Task.Yield();
            }
        }

        return PathHelper.ValidateDirectoryPath(dataPath, memberName, pathMustBeAbsolute, true)?.ErrorDescription;
	}

    /// <summary>
    /// Only the prefix is inspected. Exactly two backslashes is not UNC, and anything after the
    /// prefix is left to ValidateUncPath.
    /// </summary>
    public static bool IsUncPath(string path) => path.Length > 2 && path.StartsWith(@"\\");
}
