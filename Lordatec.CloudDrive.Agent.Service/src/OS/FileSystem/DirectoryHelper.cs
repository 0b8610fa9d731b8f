/*
 * Recursively copies a directory tree to a target root, rebuilding each entry's path relative to
 * the source root. It reports every copied file through an optional callback and checks for
 * cancellation before each entry.
 */
using System;
using System.IO;
using System.Threading;
using Lordatec.Framework.Common.FileAccess;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem;

public static class DirectoryHelper
{
    public static void CopyDirectory(string sourcePath, string targetPath, Action<string, string> onFileCopied, CancellationToken ct)
    {
        CopyDirectory(sourcePath, sourcePath, targetPath, onFileCopied, ct);
    }

    /// <summary>
    /// rootSource stays fixed through the recursion while directoryPath descends. For the first
    /// call the relative path is ".", so the target directory is rootTarget itself.
    /// </summary>
    private static void CopyDirectory(string rootSource, string directoryPath, string rootTarget, Action<string, string> onFileCopied, CancellationToken ct)
    {
        var relativePath = Path.GetRelativePath(rootSource, directoryPath);
        var targetDirectory = Path.GetFullPath(relativePath, rootTarget);
        SystemFile.EnsureDirectory(targetDirectory);

        // Entries that SystemFile.Exists reports are copied as files, and every other entry is
        // recursed into as a subdirectory. Files copied before a cancellation remain in the
        // target.
        foreach (var entry in SystemFile.EnumerateFileSystemEntries(directoryPath, "*"))
        {
            ct.ThrowIfCancellationRequested();

            if (SystemFile.Exists(entry))
            {
                // For example, source root C:\a and entry C:\a\b\c.txt give b\c.txt, which
                // resolves under rootTarget.
                var relativeFile = Path.GetRelativePath(rootSource, entry);
                var targetFilePath = Path.GetFullPath(relativeFile, rootTarget);
                SystemFile.Copy(entry, targetFilePath);
                onFileCopied?.Invoke(entry, targetFilePath);
            }
            else
            {
                CopyDirectory(rootSource, entry, rootTarget, onFileCopied, ct);
            }
        }
    }
}
