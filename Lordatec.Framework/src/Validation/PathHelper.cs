/*
 * Validates and normalizes file-system paths typed by users. Each check returns a ValidationError
 * for the first problem found, or null when the input passes. ValidateFilePath splits a path into
 * its directory and file name, runs ValidateDirectoryPath on the directory, optionally checks that
 * the directory exists and that the extension matches, then runs ValidateFileName on the name.
 * ValidateDirectoryPath applies textual checks in a fixed order: length, dot-edged folder names,
 * doubled separators, volume colon, forbidden characters and space-edged segments. Only then does
 * it run the optional absoluteness and existence checks, which query the file system. Every error
 * is built by GenerateValidationError with the property name as its member.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lordatec.Framework.Validation;

public static class PathHelper
{
    /// <summary>
    /// Under the ja-JP culture this returns '¥', which IsForbiddenFileNameCharacter then rejects in
    /// file names. Any other culture gets the platform separator.
    /// </summary>
    public static char CultureDirectorySeparatorChar
    {
        get
        {
            if (CultureInfo.CurrentCulture.Name == "ja-JP")
                return '¥';
            else
                return Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// Null or empty input is returned as is. Otherwise alternate separators become primary ones,
    /// and trailing separators and surrounding whitespace are removed. On Windows, "C:/data/"
    /// becomes "C:\data", and "C:/" becomes "C:\" because a bare drive gets its separator back.
    /// </summary>
    public static string? NormalizePath(string? filePath)
    {
        if (filePath.IsNullOrEmpty())
            return filePath;
        else
        {
            var normalizedPath = filePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            return normalizedPath.RemoveTrailingPathSeparators();
        }
    }

    public static ValidationError? ValidateFilePath(string? filePath, string propertyName, bool pathMustBeAbsolute, bool directoryMustExist,
        string? fileExtension = null, string? errorMessage = null)
    {
        try
        {
            // Path.GetDirectoryName and Path.GetFileName accept null, so the null-forgiving operator
            // holds here.
            var directoryPath = Path.GetDirectoryName(filePath!);

            // When the directory part is empty or shorter than three characters and an absolute
            // path is required, the whole file path is validated instead. For example, a bare
            // "a.txt" then fails as not absolute rather than passing with an empty directory.
            var validateDirectoryError = ValidateDirectoryPath((string.IsNullOrEmpty(directoryPath) || directoryPath.Trim().Length < 3) && pathMustBeAbsolute ? filePath : directoryPath,
                propertyName, pathMustBeAbsolute, false, errorMessage);
            if (validateDirectoryError != null)
                return validateDirectoryError;

            // Existence is checked here because the directory validation above is always called
            // with pathMustExist set to false.
            if (directoryMustExist && !Directory.Exists(directoryPath))
                return GenerateValidationError(propertyName, MarkForNls.Nls["Directory does not exist"]);

            // The file name is empty when the path ends with a separator, for example "C:\data\".
            var fileName = Path.GetFileName(filePath!);
            if (string.IsNullOrEmpty(fileName))
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["File name is empty"]);

            // The comparison is case-sensitive, and the expected extension must include the dot.
            // With ".xml", the name "report.XML" fails.
            if (!string.IsNullOrEmpty(fileExtension) && Path.GetExtension(fileName) != fileExtension)
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid file extension"]);

            return ValidateFileName(fileName, propertyName, errorMessage);
        }
        catch (Exception)
        {
            // Any exception thrown by the Path or Directory calls above becomes a file-name error
            // instead of propagating.
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid file name"]);
        }
    }

    public static ValidationError? ValidateFileName(string fileName, string propertyName, string? errorMessage = null)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            // NOTE: The public API of Framework states that empty or null strings pass the security check
            //       yet this seems to be illogical. But because of backward-compatibility the current behavior is kept.
            return null;
        }

        // After trimming, a name made only of spaces becomes empty and fails, unlike the empty
        // input accepted above.
        fileName = fileName.Trim();

        if (fileName == String.Empty)
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid file name"]);

        // Select is lazy, so scanning stops at the first forbidden character and only that
        // character's error is returned.
        return fileName.Select(c => IsForbiddenFileNameCharacter(c, propertyName, errorMessage))
                .FirstOrDefault(validationError => validationError != null);
    }

    public static ValidationError? ValidateDirectoryPath(string? path, string propertyName,
        bool pathMustBeAbsolute, bool pathMustExist, string? errorMessage = null)
    {
        if (string.IsNullOrEmpty(path))
        {
            // NOTE: The public API of Framework states that empty or null strings pass the security check
            //       yet this seems to be illogical. But because of backward-compatibility the current behavior is kept.
            return null;
        }

        // Fewer than three characters after trimming, such as "C:" or "\", cannot form an absolute
        // path and fails at this point.
        if (pathMustBeAbsolute && path.Trim().Length < 3)
        {
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid path"]);
        }

        // The 259-character limit applies to the untrimmed string on every platform.
        if (path.Length > 259)
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path exceeds the maximum length of 259 characters."], propertyName);

        // Folder names are scanned for leading or trailing dots only when a dot occurs somewhere.
        // This makes "..\data" and "data.\x" fail.
        if (path.Contains("."))
        {
            var foldersValidationError = ValidateDirectoryFolderNames(path, propertyName, errorMessage);
            if (foldersValidationError != null)
                return foldersValidationError;
        }

        if (path.Length > 1)
        {
            // The first character is skipped so that a leading UNC "\\" passes. On Windows, a
            // doubled separator anywhere after it, such as "C:\a\\b" or "C:\a/\b", counts as an
            // empty folder name.
            var subPath = path[1..];

            if (CheckPathContains(subPath, propertyName, Path.DirectorySeparatorChar, Path.DirectorySeparatorChar, errorMessage, out var error))
                return error;
            if (CheckPathContains(subPath, propertyName, Path.AltDirectorySeparatorChar, Path.AltDirectorySeparatorChar, errorMessage, out error))
                return error;
            if (CheckPathContains(subPath, propertyName, Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, errorMessage, out error))
                return error;
            if (CheckPathContains(subPath, propertyName, Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar, errorMessage, out error))
                return error;

            // Only a colon at index 1, a drive letter like "C:", is allowed; at index 0 or later
            // it is an error. Drive letters are Windows's: elsewhere the volume separator is the
            // directory separator itself, so there is nothing to check.
            var position = OperatingSystem.IsWindows() ? path.LastIndexOf(Path.VolumeSeparatorChar) : -1;
            if (position == 0 || position > 1)
            {
                // A single colon beyond index 1 is reported as a wrong position. A lone colon at
                // index 0, or more than one colon as in "C:\a:b", is reported as an invalid
                // character.
                if (position > 1 && position == path.IndexOf(Path.VolumeSeparatorChar))
                    return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Character {0} at wrong position"], Path.VolumeSeparatorChar);
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid character {0} at this position"], Path.VolumeSeparatorChar);
            }

            // After a drive letter the next character must be a separator, so "C:data" fails.
            if (position == 1 && path.Length > 2 && path[2] != Path.AltDirectorySeparatorChar && path[2] != Path.DirectorySeparatorChar)
            {
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path separator character expected at this position"]);
            }
        }

        // Besides the characters listed in IsForbiddenFilePathCharacter, anything in
        // Path.GetInvalidPathChars is rejected. The first hit is returned.
        var hasForbiddenCharacters = path.Select(c => IsForbiddenFilePathCharacter(c, propertyName, errorMessage));
        var validationError = hasForbiddenCharacters.FirstOrDefault(validationError => validationError != null);
        if (validationError != null)
            return validationError;

        // The path is split once per separator kind. On Windows, "C:\a /b" passes the split on '\'
        // but fails the split on '/', where "C:\a " ends with a space.
        var containsSubPathsWithLeaderOrTrailingWhitespace = path.Split(Path.DirectorySeparatorChar).Any(subDir => subDir.StartsWith(" ") || subDir.EndsWith(" "));
        if (containsSubPathsWithLeaderOrTrailingWhitespace)
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path contains sub paths which starts or end with whitespace."]);

        containsSubPathsWithLeaderOrTrailingWhitespace = path.Split(Path.AltDirectorySeparatorChar).Any(subDir => subDir.StartsWith(" ") || subDir.EndsWith(" "));
        if (containsSubPathsWithLeaderOrTrailingWhitespace)
            return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path contains sub paths which starts or end with whitespace."]);

        if (pathMustBeAbsolute)
        {
            // A single leading separator, "\data", is rooted on the current drive but not
            // absolute; length is at least 3 here. Off Windows it is the root of an absolute path.
            if (OperatingSystem.IsWindows() && (path[0] == Path.AltDirectorySeparatorChar || path[0] == Path.DirectorySeparatorChar) &&
                path[1] != Path.AltDirectorySeparatorChar && path[1] != Path.DirectorySeparatorChar)
            {
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path must be an absolute path"], propertyName);
            }

            string? pathRoot;

            try
            {
                // GetPathRoot gives an empty root for a relative path such as "data\x", which
                // fails. GetFullPath then resolves the path before the UNC and rooted checks
                // below.
                pathRoot = Path.GetPathRoot(path);
                if (string.IsNullOrEmpty(pathRoot))
                    return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path must be an absolute path"], propertyName);
                path = Path.GetFullPath(path);
            }
            catch (PathTooLongException)
            {
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path exceeds the maximum length of 259 characters."], propertyName);
            }
            catch (ArgumentException)
            {
                // A path beginning with "\\" is reported as a bad UNC path, naming the path; any
                // other path gets the generic invalid-path message.
                return path.StartsWith("\\\\")
                    ? GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path is not a valid UNC path"], path)
                    : GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid path"]);
            }

            if (!pathRoot.StartsWith("\\\\") && HasDirectories(pathRoot) && !Directory.Exists(pathRoot))
            {
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Drive '{0}' does not exist"], pathRoot);
            }

            if (pathRoot.StartsWith("\\\\"))
            {
                // The part after "\\" must split into a server and a non-empty share.
                // "server\share" passes, while "server" alone or "server\" fails.
                var entries = path[2..].Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
                if (entries.Length < 2 ||
                    (entries.Length == 2 && string.IsNullOrEmpty(entries[1])))
                    return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Path is not a valid UNC path"], pathRoot);
            }

            try
            {
                if (path.Length > 2 && !Path.IsPathRooted(path))
                    return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid path"]);
            }
            catch (Exception)
            {
                return GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid path"]);
            }
        }

        if (pathMustExist)
        {
            // A path whose last segment has an extension is treated as a file, so its parent is
            // checked instead. For example, "C:\data\a.txt" checks "C:\data".
            if (!string.IsNullOrEmpty(Path.GetExtension(path)))
                path = Path.GetDirectoryName(path);

            if (!Directory.Exists(path))
                return GenerateValidationError(propertyName, MarkForNls.Nls["Path does not exist"]);
        }

        return null;
    }

    static bool HasDirectories(string path)
    {
        return path != Directory.GetDirectoryRoot(path);
    }

    static ValidationError GenerateValidationError(string propertyName, string message, params object[] args)
    {
        // The description gets an empty key and the message as passed, with its format arguments.
        // Several callers also pass propertyName as the format argument.
        return new ValidationError(new ErrorDescription(string.Empty, message, args), [propertyName]);
    }

    static string? RemoveTrailingPathSeparators(this string? path)
    {
        // Only the primary separator is trimmed, which is enough after NormalizePath has converted
        // alternate ones. Whitespace is trimmed after that step, so "C:\data\ " comes back as
        // "C:\data\" with its trailing separator kept.
        var pathWithoutEndingSlash = path?.TrimEnd(Path.DirectorySeparatorChar);
        pathWithoutEndingSlash = pathWithoutEndingSlash?.Trim();

        if (string.IsNullOrEmpty(pathWithoutEndingSlash))
            return pathWithoutEndingSlash;

        if (pathWithoutEndingSlash.EndsWith(":"))
            pathWithoutEndingSlash += Path.DirectorySeparatorChar;

        return pathWithoutEndingSlash.Trim();
    }

    static bool CheckPathContains(string path, string propertyName, char char1, char char2, string? errorMessage, [NotNullWhen(true)] out ValidationError? error)
    {
        // Looks for char1 immediately followed by char2. The message shows that pair, for example
        // "\\".
        if (path.Contains(new string([char1, char2])))
        {
            error = GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Empty folder name between {0}"], char1.ToString(CultureInfo.InvariantCulture) + char2);
            return true;
        }

        error = null;
        return false;
    }

    static ValidationError? ValidateDirectoryFolderNames(string text, string propertyName, string? errorMessage)
    {
        // Splits on both separators, so "a/.b\c" fails on ".b". A trailing separator yields an
        // empty last name, which has no dot and passes.
        var isSubDirectoryWithLeadingOrTrailingDot = text.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar])
                                                         .Any(folderName => folderName.StartsWith(".") || folderName.EndsWith("."));

        return isSubDirectoryWithLeadingOrTrailingDot == false
               ? null
               : GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Text cannot contain '.' as the first or last character"], propertyName);
    }

    static ValidationError? IsForbiddenFilePathCharacter(char c, string propertyName, string? errorMessage = null)
    {
        // Path characters must allow ':', '\' and '/', so only quotes, wildcards and angle
        // brackets are listed here, plus whatever the platform reports as invalid.
        return c switch
        {
            '"' or '*' or '<' or '>' or '?' => GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid character '{0}'"], c),
            _ => Path.GetInvalidPathChars().Any(invalidChar => c == invalidChar)
                           ? GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid character '{0}'"], c)
                           : null
        };
    }

    static ValidationError? IsForbiddenFileNameCharacter(char c, string propertyName, string? errorMessage = null)
    {
        // File names also reject both separators, ':' and the culture separator. So "a:b" always
        // fails, and "a¥b" fails under ja-JP.
        return c switch
        {
            '"' or '*' or '/' or ':' or '<' or '>' or '?' or '\\' => GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid character '{0}'"], c),
            _ => c == CultureDirectorySeparatorChar || Path.GetInvalidFileNameChars().Any(invalidChar => c == invalidChar)
                           ? GenerateValidationError(propertyName, errorMessage ?? MarkForNls.Nls["Invalid character '{0}'"], c)
                           : null
        };
    }
}
