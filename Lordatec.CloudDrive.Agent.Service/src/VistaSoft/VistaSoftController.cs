/*
 * Coordinates a cloud restore with the VistaSoft program through files the two share. Shutdown and
 * startup write the CloudRestoreRequested value into the Configuration object of the deployment
 * config JSON. They then watch that file until the program's CloudRestoreActive value reaches the
 * wanted state. Restore creates progress.json in the target directory and watches it for an
 * error-type entry or for its deletion; on success it reads the newest reconstruction report for
 * failed images. File opens go through ExecuteWithRetries, and file watching goes through an
 * injectable callback that defaults to a FileSystemWatcher.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Agent.Service.VistaSoft.RestoreErrors;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class VistaSoftController : IShutdownVistaSoft,
                                          IStartupVistaSoft,
                                          IRestoreVistaSoft {
    private readonly VistaSoftInstallation          _installation;
    private readonly ObserveFileChanges             _observeFileChanges;
    /// <summary>
    /// Injectable directory listing and line reading, used only by ParseReport; they default to
    /// SystemFile calls.
    /// </summary>
    private readonly Func<string, string, SearchOption, IEnumerable<string>> _getFilesOfDirectory;
    private readonly Func<string, IEnumerable<string>> _getLinesOfFile;
    /// <summary>
    /// Resolved on each access and throws InvalidOperationException when the installation has no
    /// config path, so every config read or write fails the same way.
    /// </summary>
    private          string              DeploymentConfigPath => _installation.DeploymentConfigPath
                                                              ?? throw new InvalidOperationException("VistaSoft is not installed");

    public const string CloudRestoreRequested = nameof(CloudRestoreRequested);
    public const string CloudRestoreActive    = nameof(CloudRestoreActive);
    public const string ProgressFileName      = "progress.json";
    public const string ErrorType             = "error-type";

    /// <summary>
    /// Wait times in milliseconds between attempts in ExecuteWithRetries: four waits give up to
    /// five attempts, sleeping 100 + 200 + 500 + 1000 = 1800 ms before the last one, whose
    /// exception is not caught.
    /// </summary>
    public readonly int[] OpenJsonFileDelays = [100, 200, 500, 1000];

    public VistaSoftController(VistaSoftInstallation installation, ObserveFileChanges observeFileChanges = null,
                               Func<string, string, SearchOption, IEnumerable<string>> getFilesOfDirectory = null,
                               Func<string, IEnumerable<string>> getLinesOfFile = null) {
        _installation = installation;
        _observeFileChanges = observeFileChanges ?? WatchFile;
        _getFilesOfDirectory = getFilesOfDirectory ?? SystemFile.EnumerateFiles;
        _getLinesOfFile = getLinesOfFile ?? SystemFile.ReadLines;
    }

    /// <summary>
    /// Asks the program to release targetPath and completes once its CloudRestoreActive value names
    /// the same path; there is no timeout, so only cancellation ends the wait otherwise.
    /// </summary>
    public async Task<RestoreError?> ShutDownAsync(string targetPath, CancellationToken cancellationToken) {
        if (!Directory.Exists(targetPath)) {
            return new InternalError(new InvalidOperationException("Target directory " + targetPath +
                                                                   " has unexpectedly been removed."));
        }

        {
            var error = await WriteRestoreRequested(targetPath);
            if (error != null) return error;
        }
        return await WaitRestoreActiveStateChangedInVistaSoft(active => active.IsSamePath(targetPath), null, cancellationToken);
    }

    /// <summary>
    /// Clears the request by writing null, then waits up to 15 seconds for CloudRestoreActive to
    /// become absent or JSON null. The second value is the negation of HasActiveEncryptionKey and
    /// is null whenever an error is returned.
    /// </summary>
    public async Task<(RestoreError error, bool? encryptionEnabled)> StartUpAsync(CancellationToken cancellationToken) {
        {
            var error = await WriteRestoreRequested(null);
            if (error != null) return (error, null);
        }

        {
            var error = await WaitRestoreActiveStateChangedInVistaSoft(active => active == null, TimeSpan.FromSeconds(15), cancellationToken);
            if (error != null) return (error, null);
        }

        var hasActiveEncryptionKey = _installation.HasActiveEncryptionKey();
        return (null, !hasActiveEncryptionKey);
    }

    public async Task<(RestoreError error, RestoreWarning restoreWarning)> RestoreAsync(string targetPath, CancellationToken cancellationToken) {
        var version = _installation.ReadVersion();
        // Versions below 4.0.11 keep the data and the DBReconstruct reports in an extra VistaSoft
        // folder under targetPath. The restored entries are therefore moved there first, and the
        // report path follows the same layout.
        var hasExtraVistaSoftFolder = version < new Version(4, 0, 11);
        if (hasExtraVistaSoftFolder) {
            MoveDataInVistaSoftSubfolder(targetPath, cancellationToken);
        }

        var tcs = new TaskCompletionSource<RestoreError?>();
        var progressFilePath = Path.Combine(targetPath, ProgressFileName);
        var reportPath = Path.Combine(hasExtraVistaSoftFolder ?[targetPath, "VistaSoft", "DBReconstruct"] : [targetPath, "DBReconstruct"]);
        // An empty progress file is created before watching; its deletion completes the restore
        // with no error.
        await SystemFile.Create(progressFilePath).DisposeAsync();
        // On cancellation the running restore gets a 15 second grace period: if tcs completes
        // within it, the delay is cancelled; otherwise tcs is cancelled and awaiting it throws.
        await using var _ = cancellationToken.Register(async () => {
            using var timeoutCancellationTokenSource = new CancellationTokenSource();
            if (await Task.WhenAny(tcs.Task, TaskHelper.Delay(TimeSpan.FromSeconds(15), timeoutCancellationTokenSource.Token)) != tcs.Task) {
                tcs.TrySetCanceled();
            }
            else {
                await timeoutCancellationTokenSource.CancelAsync();
            }
        });

        // Each change rereads the progress file. An error-type entry completes with that error, an
        // IOException with an IOError, and any other exception, including an unknown error type,
        // faults the task. A deletion completes with null.
        using (_observeFileChanges(progressFilePath,
                   () => {
                       try {
                           var restoreError = ReadVistaSoftError(progressFilePath);

                           if (restoreError != null) {
                               tcs.TrySetResult(restoreError);
                           }
                       }
                       catch (IOException e) {
                           tcs.TrySetResult(new IOError(progressFilePath, false, e));
                       }
                       catch (Exception e) {
                           tcs.TrySetException(e);
                       }
                   },
                   () => {
                       tcs.TrySetResult(null);
                   })) {
            // The program may already have finished and deleted the file before the watcher was
            // attached.
            if (!SystemFile.Exists(progressFilePath)) {
                tcs.TrySetResult(null);
            }
            var error = await tcs.Task;
            // The report is read only on success; a failed restore returns no warning.
            return (error, error is null ? ParseReport(reportPath) : null);
        }
    }

    /// <summary>
    /// Moves every top-level entry of targetPath except the VistaSoft folder itself into that
    /// folder, keeping each name. Cancellation is checked before each move, so a cancelled call can
    /// leave entries split between both places.
    /// </summary>
    private static void MoveDataInVistaSoftSubfolder(string targetPath, CancellationToken ct) {
        var vistaSoftDir = Path.Combine(targetPath, "VistaSoft");
        SystemFile.EnsureDirectory(vistaSoftDir);
        foreach (var fileSystemEntry in SystemFile.EnumerateFileSystemEntries(targetPath, "*")) {
            if (!fileSystemEntry.IsSamePath(vistaSoftDir)) {
                ct.ThrowIfCancellationRequested();
                var targetEntryPath = Path.Combine(vistaSoftDir, Path.GetRelativePath(targetPath, fileSystemEntry));
                if (Directory.Exists(fileSystemEntry)) {
                    Directory.Move(fileSystemEntry, targetEntryPath);
                }
                else {
                    SystemFile.Move(fileSystemEntry, targetEntryPath, false);
                }
            }
        }
    }

    [CanBeNull]
    private RestoreWarning ParseReport(string reportPath) {
        // Only report files directly in reportPath are considered, and the one with the latest
        // creation time is used.
        var fileInfos = _getFilesOfDirectory(reportPath, "recon_report_*.txt", SearchOption.TopDirectoryOnly).Select(fn => new FileInfo(fn)).ToList();
        var maxCreationTime = fileInfos.Max(fi => fi.CreationTime);
        var reportFile = fileInfos.Single(fi => fi.CreationTime == maxCreationTime).FullName;

        var lines = _getLinesOfFile(reportFile).ToList();
        var firstLine = lines[0];
        // A first line such as "3 images could not be reconstructed." yields 3 from its first
        // whitespace-separated token. A non-numeric token parses to 0, which like any count below
        // 1 gives no warning.
        if (!firstLine.Contains("images could not be reconstructed.")) {
            return null;
        }

        var firstElement = firstLine.Split().First();
        int.TryParse(firstElement, out var failedImages);
        if (failedImages >= 1) {
            return new ReconstructWarning {
                FailedImagesCount = failedImages,
                ReportFile = reportFile
            };
        }

        return null;
    }

    [CanBeNull]
    private RestoreError ReadVistaSoftError(string progressFilePath) {
        // Without an error-type key the restore is still running and null is returned.
        var json = ReadJsonFile(progressFilePath);
        if (!json.TryGetPropertyValue(ErrorType, out var errorTypeNode)) {
            return null;
        }

        var errorType = errorTypeNode.AsValue().ToString();
        // Every other key becomes a parameter holding its string form, or null for a JSON null.
        var errorParams = json.Where(entry => entry.Key != ErrorType).ToDictionary(entry => entry.Key, entry => entry.Value?.AsValue().ToString());
        return CreateError(errorType, errorParams);
    }

    /// <summary>
    /// Only the InternalError type is mapped. It requires error-message, and a missing key throws
    /// KeyNotFoundException; technical-details is taken when present. Any other type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static RestoreError CreateError(string errorType, Dictionary<string, string> errorParams) {
        if (errorType == "InternalError") {
            return new InternalVistaSoftError(errorParams["error-message"],
                                              errorParams.GetValueOrDefault("technical-details", null));
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Completes when filter accepts the current CloudRestoreActive value, checked once at once and
    /// again on every change of the config file. A null timeout waits without limit; otherwise a
    /// TimeoutError is returned if the limit passes first. An IOException while reading completes
    /// with an IOError and any other exception faults the result; cancellation makes awaiting it
    /// throw.
    /// </summary>
    private async Task<RestoreError> WaitRestoreActiveStateChangedInVistaSoft(Predicate<string> filter, TimeSpan? timeout, CancellationToken cancellationToken) {
        var tcs = new TaskCompletionSource<RestoreError>();
        // Disposed in the finally block, so a later cancellation no longer touches this tcs.
        var _ = cancellationToken.Register(() => tcs.TrySetCanceled());
        try {
            Action checkActive = () => {
                           try {
                               var active = ReadRestoreActive();
                               if (filter(active)) {
                                   tcs.TrySetResult(null);
                               }
                           }
                           catch (IOException e) {
                               tcs.TrySetResult(new IOError(DeploymentConfigPath, false, e));
                           }
                           catch (Exception e) {
                               tcs.TrySetException(e);
                           }
                       };
            using (_observeFileChanges(DeploymentConfigPath, checkActive)) {
                // The flag may already be in the requested state before the watcher is attached,
                // so the current value is read once here.
                checkActive();
                if (timeout != null) {
                    using var timeoutCancellationTokenSource = new CancellationTokenSource();
                    if (await Task.WhenAny(tcs.Task, TaskHelper.Delay(timeout.Value, timeoutCancellationTokenSource.Token)) != tcs.Task) {
                        return new TimeoutError(timeout.Value);
                    }
                    // Stops the pending delay once the state change has won the race.
                    await timeoutCancellationTokenSource.CancelAsync();
                }

                return await tcs.Task;
            }
        }
        finally {
            await _.DisposeAsync();
        }
    }

    /// <summary>
    /// Returns CloudRestoreActive as a string, or null when it is absent or JSON null; a missing
    /// Configuration object fails Check.State.
    /// </summary>
    private string ReadRestoreActive() {
        var deploymentConfigFile = ReadJsonFile(DeploymentConfigPath);
        var co = deploymentConfigFile["Configuration"] as JsonObject;
        Check.State(co != null, nameof(co) + " != null");
        return co[CloudRestoreActive]?.AsValue().ToString();
    }

    /// <summary>
    /// Opens the config with FileShare.None and retries, so other processes cannot open it during
    /// the rewrite. It then sets CloudRestoreRequested to value, and a null value is written as
    /// JSON null. An IOException from the last open attempt or from the rewrite is returned as an
    /// IOError instead of thrown.
    /// </summary>
    private async Task<RestoreError> WriteRestoreRequested(string value) {
        var filePath = DeploymentConfigPath;
        try {
            await using var fileStream = ExecuteWithRetries(() =>
                SystemFile.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None),
                                                      OpenJsonFileDelays);

            await ChangeDeploymentConfig(fileStream, co => co[CloudRestoreRequested] = value);
            return null;
        }
        catch (IOException e) {
            return new IOError(filePath, true, e);
        }
    }

    /// <summary>
    /// Parses the whole stream, applies changeAction to the Configuration object and writes the
    /// root back indented over the same stream from offset 0. Relaxed escaping keeps non-ASCII
    /// characters unescaped, and the stream stays open for the caller to dispose.
    /// </summary>
    public static async Task ChangeDeploymentConfig(Stream fileStream, Action<JsonObject> changeAction) {
        var jo = await JsonNode.ParseAsync(fileStream) as JsonObject;
        Check.State(jo != null, nameof(jo) + " != null");
        var co = jo["Configuration"] as JsonObject;
        Check.State(co != null, nameof(co) + " != null");
        changeAction(co);
        // The root is found again through the Configuration node's parent, which must be the
        // top-level object.
        jo = co.Parent as JsonObject;
        Check.State(jo != null && jo.Parent == null, "Root JObject not found");
        JsonSerializerOptions options = new JsonSerializerOptions {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true
        };
        var sb = new StringBuilder(jo.ToJsonString(options));
        fileStream.Position = 0;
        await using var sw = new StreamWriter(fileStream, null, -1, true);
        await sw.WriteAsync(sb);
        // Sets the length to the stream position after writing, cutting off old bytes past that
        // point.
        fileStream.SetLength(fileStream.Position);
    }

    /// <summary>
    /// FileShare.Read lets other readers open the file. A parse failure or a non-object root also
    /// counts as a failed attempt and is retried.
    /// </summary>
    private JsonObject ReadJsonFile(string filePath) {
        var json = ExecuteWithRetries(() => {
            using var stream = SystemFile.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return (JsonObject)JsonNode.Parse(stream) ??
                   throw new InvalidOperationException("Invalid JSON file '" + filePath + "'");
        }, OpenJsonFileDelays);
        return json;
    }

    /// <summary>
    /// Every exception, not only IO errors, triggers a retry, and the calling thread is blocked by
    /// Thread.Sleep during each wait.
    /// </summary>
    private static T ExecuteWithRetries<T>(Func<T> action, int[] retryDelay) {
        foreach (var delay in retryDelay) {
            try {
                return action();
            }
            catch {
                Thread.Sleep(delay);
            }
        }

        return action();
    }

    /// <summary>
    /// Watches only the named file in its parent directory; disposing the returned watcher stops
    /// the callbacks. One save can raise Changed more than once, and the callers' TrySet calls make
    /// repeated events harmless.
    /// </summary>
    internal static IDisposable WatchFile(string filePath, Action onChange, Action onDeleted = null) {
        var directory = Path.GetDirectoryName(filePath) ?? throw new ArgumentException("File path has not parent directory");
        var fsw = new FileSystemWatcher(directory, Path.GetFileName(filePath));
        fsw.Changed += (_, _) => onChange();
        fsw.Deleted += (_, _) => onDeleted?.Invoke();
        fsw.EnableRaisingEvents = true;
        return fsw;
    }
}
