/*
 * Moves a restored tree from a temporary directory to the target by copying it and then deleting
 * the source, reporting progress as a fraction of bytes copied. A first pass over the files in all
 * subdirectories counts them and sums their sizes, so the copy callback can report absolute
 * progress. A failed copy or a cancellation is caught and returned as a result that carries the
 * exception message and the counts reached so far. A failed delete of the source is only logged.
 */
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public sealed class MoveFilesFromTemp : RestoreBackup.IMoveFilesFromTemp
{
    private readonly ILogger _logger;

    public MoveFilesFromTemp(ILogger<MoveFilesFromTemp> logger)
    {
        _logger = logger;
    }

    public RestoreBackup.IMoveFilesFromTemp.Result MoveFiles(string sourcePath, string targetPath, Action<double> progress, CancellationToken ct)
    {
        progress(0);

        long expectedFiles = 0;
        long filesCopied = 0;

        long totalBytes = 0;
        long bytesCopied = 0;

        try
        {
            // progress must be absolute per file, not relative per directory
            foreach (string path in Lordatec.Framework.Common.FileAccess.SystemFile.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories))
            {
                ct.ThrowIfCancellationRequested();

                var file = new FileInfo(path);
                expectedFiles += 1;
                totalBytes += file.Length;
            }

            DirectoryHelper.CopyDirectory(sourcePath, targetPath, (filePath, _) =>
            {
                filesCopied += 1;
                bytesCopied += new FileInfo(filePath).Length;

                // For example, after 30 of 120 bytes have been copied, progress reports 0.25.
                progress((double)bytesCopied / totalBytes);
            }, ct);

            try
            {
                Lordatec.Framework.Common.FileAccess.SystemFile.DeleteDirectoryIfExisting(sourcePath);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to delete temporary directory '{sourcePath}' after copying files.", ex);
            }

            progress(1);

            return new RestoreBackup.IMoveFilesFromTemp.Result(null, expectedFiles, filesCopied);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to move files from temporary directory '{sourcePath}' to target directory '{targetPath}'", ex);
            // The cancellation checks throw OperationCanceledException inside this try, so a
            // cancelled move also ends here and is reported only through its message.
            return new RestoreBackup.IMoveFilesFromTemp.Result(ex.Message, expectedFiles, filesCopied);
        }
    }
}
