/*
 * Decides whether a changed file under a watched directory belongs to a monitored set, checking
 * three things in turn. First comes depth: only top-level files pass unless subdirectories are
 * included. Next, the file name must match a semicolon-separated list of simple masks. Last come
 * any rules a subclass adds. FileWatcher also calls the static mask test directly, and subclasses
 * use TryGetSuffix to parse names that start with a fixed prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public abstract class FilePathMatcher
    {
        protected FilePathMatcher(bool includeSubdirectories, string directoryFilter)
        {
            IncludeSubdirectories = includeSubdirectories;
            DirectoryFilter       = directoryFilter;
        }

        public bool IncludeSubdirectories { get; }

        public string DirectoryFilter { get; }

        /// <summary>
        /// Example: for directory C:\Data and file C:\Data\abc\x.dcm, the relative path is
        /// abc\x.dcm and the subdirectory is "abc". A file directly in the directory yields an
        /// empty subdirectory, which always passes the depth check. Deeper files reach subclasses
        /// with a multi-level subdirectory such as a\b.
        /// </summary>
        public bool FileMatches(string directoryPath, string filePath)
        {
            var relativeUpdateFilePath = Path.GetRelativePath(directoryPath, filePath);
            var updateFileSubDirectory = Path.GetDirectoryName(relativeUpdateFilePath);

            if (!IncludeSubdirectories && updateFileSubDirectory.IsNotNullOrEmpty())
                return false;

            return FileMatchesFilter(filePath, DirectoryFilter) &&
                   FileMatchesSpecialRules(updateFileSubDirectory, Path.GetFileName(filePath));
        }

        protected virtual bool FileMatchesSpecialRules(string subDirectory, string fileName)
        {
            return true;
        }

        public const char DirectoryFilterSeparator = ';';

        /// <summary>
        /// Each mask may be "*", a leading-'*' suffix, a trailing-'*' prefix, or an exact name,
        /// compared case-insensitively against the file name alone. Example: "*.dcm" matches
        /// IMG.DCM, and "backup*" matches backup_1.dbu. A '*' in any other position is compared as
        /// literal text.
        /// </summary>
        public static bool FileMatchesFilter(string filePath, string filter)
        {
            return filter.Split(DirectoryFilterSeparator)
                         .Any(
                              mask =>
                              {
                                  if (mask == "*")
                                      return true;

                                  var fileName = Path.GetFileName(filePath);

                                  if (mask.StartsWith("*"))
                                      return fileName.EndsWith(mask.Remove(0,        1), StringComparison.InvariantCultureIgnoreCase);
                                  if (mask.EndsWith("*"))
                                      return fileName.StartsWith(mask.Remove(mask.Length - 1, 1), StringComparison.InvariantCultureIgnoreCase);
                                  return fileName.Equals(mask, StringComparison.InvariantCultureIgnoreCase);
                              });
        }

        /// <summary>
        /// Removes the extension, then a case-insensitive prefix, and succeeds only if something is
        /// left. Example: backup_12.dbu with prefix "backup_" gives suffix "12", while backup_.dbu
        /// gives false with an empty suffix.
        /// </summary>
        protected static bool TryGetSuffix(string fileName, string prefix, out string suffix)
        {
            suffix = string.Empty;

            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);

            if (nameWithoutExtension.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                return (suffix = nameWithoutExtension.Remove(0, prefix.Length)).Length > 0;

            return false;
        }
    }
}
