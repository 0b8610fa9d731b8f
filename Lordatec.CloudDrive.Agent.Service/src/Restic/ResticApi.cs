/*
 * Runs the restic command-line tool and turns its JSON output into typed results. Each command
 * class builds an argument string and passes it to Command.RunProcessIntern. That method either
 * hands the call to a static IProcessRunner or builds a Process. Process.Run holds a
 * per-repository lock, starts restic with " --json" appended and the password and repository
 * passed as environment variables, and retries once after an "unlock" if the repository is locked.
 * Result and Result<T> then turn the exit code, the last stdout line and the stderr lines into a
 * message, error text and error items.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Json;
using Lordatec.CloudDrive.Agent.Service.OS;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Service.Restic;

public static class ResticApi
{
    private static readonly ILogger Log = LoggerFactory.Log4(typeof(ResticApi));

    /// <summary>
    /// Web defaults plus snake_case naming let restic's keys such as "message_type" or
    /// "seconds_elapsed" bind to record properties such as MessageType and SecondsElapsed; all
    /// deserialization in this class shares these options.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    };

    /// <summary>
    /// Doubles trailing backslashes so they do not escape the closing quote of the argument.
    /// </summary>
    private static string QuotedArgPath(string path)
        => path + new string('\\', path.Length - path.TrimEnd('\\').Length);

    public sealed class InitCommand : Command
    {
        public InitCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        /// <summary>
        /// Restic prints the init summary as the last stdout line, and Result&lt;Summary&gt;.From
        /// deserializes that line on success.
        /// </summary>
        public Task<Result<Summary>> Run(CancellationToken ct)
            => RunProcess<Summary>("init", ct);

        public record Summary(string Id, string Repository);
    }

    public sealed class BackupCommand : Command
    {
        public BackupCommand(string resticPath, string repositoryPath, SecureString password,
            string sourcePath, bool force, IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
            Check.ArgumentNotNullOrWhitespace(sourcePath, nameof(sourcePath));
            SourcePath = sourcePath;
            Force = force;
        }

        private string SourcePath { get; }
        private bool Force { get; }
        public string? ExcludeFile { private get; init; }
        public bool DryRun { private get; init; }

        /// <summary>
        /// Builds the argument string in a fixed order: flags first, then the quoted source path,
        /// then the exclude file. Progress is parsed only when onStatus is given.
        /// </summary>
        public Task<Result<Summary>> Run(CancellationToken ct, Action<Status>? onStatus = null)
        {
            var stringBuilder = new StringBuilder("backup");
            if (DryRun)
            {
                stringBuilder.Append(" --dry-run");
            }

            if (Force)
            {
                stringBuilder.Append(" --force");
            }

            // QuotedArgPath doubles trailing backslashes, so "D:\Docs\" becomes "D:\Docs\\" inside
            // the quotes; the pair reads back as one backslash and the closing quote is kept.
            stringBuilder.Append($" \"{QuotedArgPath(SourcePath)}\"");
            if (ExcludeFile != null)
            {
                // The whole option is wrapped in quotes so an exclude file path containing spaces
                // stays one argument.
                stringBuilder.Append($" \"--iexclude-file={ExcludeFile}\"");
            }

            var arguments = stringBuilder.ToString();

            // Example: with DryRun and Force set, source "D:\Docs" and no exclude file, the
            // arguments are backup --dry-run --force "D:\Docs"; Process.RunIntern later adds
            // --json.
            return onStatus is null
                ? RunProcess<Summary>(arguments, ct)
                : RunProcess<Summary, Status>(arguments, onStatus, ct);
        }

        public record Status(
            ulong SecondsElapsed,
            ulong SecondsRemaining,
            double PercentDone,
            ulong TotalFiles,
            ulong FilesDone,
            ulong TotalBytes,
            ulong BytesDone,
            string[] CurrentFiles);

        public record Summary(
            ulong FilesNew,
            ulong FilesChanged,
            ulong FilesUnmodified,
            ulong DirsNew,
            ulong DirsChanged,
            ulong DirsUnmodified,
            long DataBlobs,
            long TreeBlobs,
            ulong DataAdded,
            ulong DataAddedPacked,
            ulong TotalFilesProcessed,
            ulong TotalBytesProcessed,
            double TotalDuration,
            string? SnapshotId);
    }

    public sealed class SnapshotsCommand : Command
    {
        public SnapshotsCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        public string? SnapshotId { private get; init; }

        /// <summary>
        /// With no SnapshotId the argument is "snapshots " and all snapshots are listed; otherwise
        /// only the given id is passed. The result array comes from the last stdout line.
        /// </summary>
        public Task<Result<SnapshotInfo[]>> Run(CancellationToken ct)
            => RunProcess<SnapshotInfo[]>("snapshots " + SnapshotId, ct);
    }

    public sealed class StatsCommand : Command
    {
        public StatsCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        /// <summary>
        /// Uses raw-data mode; the Summary fields are bound from the last stdout line on success.
        /// </summary>
        public Task<Result<Summary>> Run(CancellationToken ct)
            => RunProcess<Summary>("stats --mode=raw-data", ct);

        public record Summary(
            ulong TotalSize,
            ulong TotalFileCount,
            ulong TotalUncompressedSize,
            double CompressionRatio,
            double CompressionProgress,
            double CompressionSpaceSaving,
            ulong TotalBlobCount,
            ulong SnapshotsCount);
    }

    public sealed class ForgetCommand : Command
    {
        public ForgetCommand(string resticPath, string repositoryPath, SecureString password,
            string snapshotId, IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
            Check.ArgumentNotNullOrWhitespace(snapshotId, nameof(snapshotId));
            SnapshotId = snapshotId;
        }

        private string SnapshotId { get; }

        /// <summary>
        /// Forgets exactly one snapshot by id and yields only an exit code and error details, with
        /// no parsed message.
        /// </summary>
        public Task<Result> Run(CancellationToken ct)
            => RunProcess("forget " + SnapshotId, ct);
    }

    public sealed class PruneCommand : Command
    {
        public PruneCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        public Task<Result> Run(CancellationToken ct)
            => RunProcess("prune", ct);
    }

    public sealed class RestoreCommand : Command
    {
        public RestoreCommand(string resticPath, string repositoryPath, SecureString password,
            string targetPath, string backupPath, IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
            Check.ArgumentNotNullOrWhitespace(targetPath, nameof(targetPath));
            Check.ArgumentNotNullOrWhitespace(backupPath, nameof(backupPath));

            TargetPath = targetPath;
            BackupPath = backupPath;
        }

        private string TargetPath { get; }
        private string BackupPath { get; }

        public Task<Result<Summary>> Run(CancellationToken ct, Action<Status>? onStatus = null)
        {
            // Only paths starting with two backslashes and longer than two characters count as
            // UNC; a bare "\\" falls through to the drive-letter branch.
            bool isUnc = BackupPath.Length > 2 && BackupPath.StartsWith(@"\\");
            // UNC paths are wrapped in forward slashes and left unchanged inside. Other paths lose
            // every colon and swap backslashes for '/', so "C:\Data\Docs" becomes "/C/Data/Docs".
            var backupPath = isUnc
                ? Path.AltDirectorySeparatorChar + BackupPath + Path.AltDirectorySeparatorChar
                : (Path.AltDirectorySeparatorChar + BackupPath.Replace(":", string.Empty).Replace('\\', Path.AltDirectorySeparatorChar));
            // The source is given as latest:<converted path>, naming the latest snapshot, and the
            // target directory is quoted with trailing backslashes doubled.
            var arguments = $@"restore ""latest:{backupPath}"" --target ""{QuotedArgPath(TargetPath)}""";

            return onStatus is null
                ? RunProcess<Summary>(arguments, ct)
                : RunProcess<Summary, Status>(arguments, onStatus, ct);
        }

        public record Status(
            ulong SecondsElapsed,
            double PercentDone,
            ulong TotalFiles,
            ulong FilesRestored,
            ulong FilesSkipped,
            ulong FilesDeleted,
            ulong TotalBytes,
            ulong BytesRestored,
            ulong BytesSkipped);

        public record Summary(
            ulong SecondsElapsed,
            ulong TotalFiles,
            ulong FilesRestored,
            ulong FilesSkipped,
            ulong FilesDeleted,
            ulong TotalBytes,
            ulong BytesRestored,
            ulong BytesSkipped);
    }

    public sealed class CheckCommand : Command
    {
        public CheckCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        public bool ReadData { private get; init; }

        public async Task<Result<Summary>> Run(CancellationToken ct)
        {
            // Bypasses Result<T>.From so the summary is read even when check exits with an error
            // code; that is where NumErrors and the repair hints matter.
            var processResult = await RunProcessIntern(ReadData ? "check --read-data" : "check", ct);
            // LastOrDefault yields null for an empty stdout list, and the summary then stays null
            // instead of throwing.
            var jsonSummary = processResult.StdOutLines?.LastOrDefault();
            var summary = jsonSummary is null
                ? null
                : JsonSerializer.Deserialize<Summary>(jsonSummary, SerializerOptions);
            // Passing stderr runs Result<Summary>.SetFailure, so error items and error text are
            // filled from the stderr lines.
            return new Result<Summary>(processResult.ExitCode, summary, processResult.StdErr);
        }

        public record Summary(
            long NumErrors,
            string[] BrokenPacks,
            bool SuggestRepairIndex,
            bool SuggestPrune);
    }

    public sealed class RepairIndexCommand : Command
    {
        public RepairIndexCommand(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
            : base(resticPath, repositoryPath, password, environment)
        {
        }

        public Task<Result> Run(CancellationToken ct)
            => RunProcess("repair index", ct);
    }

    public sealed class Process
    {
        /// <summary>
        /// The positional StdOut value is exposed as StdOutLines; each list holds one entry per
        /// line received from the matching stream.
        /// </summary>
        public record ProcessResult(
            ExitCode ExitCode,
            IReadOnlyList<string> StdOut,
            IReadOnlyList<string> StdErr)
        {
            public ExitCode ExitCode { get; } = ExitCode;

            public IReadOnlyList<string> StdOutLines { get; } = StdOut;

            public IReadOnlyList<string> StdErr { get; } = StdErr;

            /// <summary>
            /// These attributes only guide nullable analysis. IsSuccess is true only for exit code
            /// 0.
            /// </summary>
            [MemberNotNullWhen(true, nameof(StdOutLines))]
            [MemberNotNullWhen(false, nameof(StdErr))]
            public bool IsSuccess => ExitCode == ExitCode.Success;
        }

        /// <summary>
        /// Keyed by repository path, so runs against one repository are serialized within this
        /// process while different repositories can run in parallel.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AsyncLock> RepositoryLocks = new();
        /// <summary>
        /// Shared by every run; each started restic process is added to it right after Start.
        /// </summary>
        private static readonly JobObject JobObject = new();

        private readonly string _resticPath;
        private readonly string? _repositoryPath;
        private readonly string _arguments;
        private readonly SecureString _securePassword;
        private readonly IDictionary<string, string> _environment;

        public Process(string resticPath, string? repositoryPath, string arguments, SecureString securePassword,
            IDictionary<string, string>? environment = null)
        {
            Check.ArgumentNotNullOrWhitespace(resticPath, nameof(resticPath));

            _resticPath = resticPath;
            _repositoryPath = repositoryPath;
            _arguments = arguments;
            _securePassword = securePassword;
            // When the caller passes a dictionary, the next line writes RESTIC_REPOSITORY into
            // that same dictionary instance.
            _environment = environment ?? new Dictionary<string, string>();
            _environment["RESTIC_REPOSITORY"] = _repositoryPath;
        }

        public async Task<ProcessResult> Run(CancellationToken ct, Action<string>? onMessage = null)
        {
            ct.ThrowIfCancellationRequested();

            // GetOrAdd creates the lock on first use of a path, and later runs on that path reuse
            // the same instance.
            var repositoryLock = RepositoryLocks.GetOrAdd(_repositoryPath, static _ => new AsyncLock());
            // The lock is held until this method returns, covering the first run, the unlock and
            // the retry.
            using var _ = await repositoryLock.EnterAsync();

            ProcessResult result = await RunIntern(ct, onMessage);
            // Only exit code 11 triggers the unlock-and-retry path. The retry happens once, and a
            // second 11 is returned as is.
            if (result.ExitCode == ExitCode.RepositoryCouldNotBeLocked)
            {
                Log.WarnFormat("Repository '{0}' is locked, trying to unlock and retry the operation...", _repositoryPath);
                var success = await Unlock();
                if (!success)
                {
                    return result;
                }

                // The retry reuses the same cancellation token and message callback, so a progress
                // callback can see output from both attempts.
                result = await RunIntern(ct, onMessage);
            }

            return result;

            async Task<bool> Unlock()
            {
                // Calls RunIntern, not Run, so the unlock does not request the repository lock
                // this method already holds. The environment already carries RESTIC_REPOSITORY.
                Process process = new Process(_resticPath, _repositoryPath, "unlock", _securePassword, _environment);
                var result = await process.RunIntern(ct);
                return result.ExitCode == ExitCode.Success;
            }
        }

        public async Task<ProcessResult> RunIntern(CancellationToken ct, Action<string>? onMessage = null)
        {
            using var process = new System.Diagnostics.Process();
            // Both streams are redirected so they can be read line by line as UTF-8, and --json is
            // appended to every command here, including unlock.
            process.StartInfo = new ProcessStartInfo
            {
                FileName = _resticPath,
                Arguments = _arguments + " --json",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // Copies the SecureString into a plain string, because the child process can only
            // receive the password as an environment value.
            string password = new NetworkCredential(string.Empty, _securePassword).Password;
            process.StartInfo.Environment.Add("RESTIC_PASSWORD",
                password != string.Empty
                    ? new NetworkCredential(string.Empty, password).Password
                    : "\0"); // restic does not like empty passwords
            // Entries from the caller's environment are added after RESTIC_PASSWORD.
            process.StartInfo.Environment.AddRange(_environment);

            var outputLines = new List<string>();
            var errorLines = new List<string>();
            // A null Data marks the end of the stream and is ignored. Each real line is stored and
            // then passed to onMessage on the event thread, while the process is still running.
            process.OutputDataReceived += (_, args) =>
            {
                if (args.Data is not null)
                {
                    outputLines.Add(args.Data);
                    onMessage?.Invoke(args.Data);
                }
            };
            // Stderr lines are only collected. Result.SetFailure parses them after exit.
            process.ErrorDataReceived += (_, args) =>
            {
                if (args.Data is not null)
                {
                    errorLines.Add(args.Data);
                }
            };

            Log.DebugFormat("Executing: restic {0}", _arguments);
            process.Start();
            // The process is added to the job object before reading starts, right after Start.
            JobObject.AddProcess(process);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                // On cancellation the process is killed and the OperationCanceledException is
                // rethrown, so no ProcessResult is returned for a cancelled run.
                await process.WaitForExitAsync(ct);
            }
            catch (OperationCanceledException)
            {
                // Kill can throw, for example when the process has already exited; that exception
                // is dropped so the cancellation still propagates.
                try { process.Kill(); } catch { }
                throw;
            }

            // The debug log shows only the last stdout line, which is usually the JSON summary,
            // followed by all stderr lines.
            Log.DebugFormat("restic {0} exited with code {1}:\n{2}", _arguments, process.ExitCode,
                string.Join("\n", outputLines.TakeLast(1).Concat(errorLines)));
            // Codes not named in ExitCode still cast to the enum, only without a name; IsSuccess
            // checks only for 0.
            var exitCode = (ExitCode)process.ExitCode;
            return new ProcessResult(exitCode, outputLines, errorLines);
        }
    }

    public abstract class Command
    {
        protected Command(string resticPath, string repositoryPath, SecureString password,
            IDictionary<string, string>? environment = null)
        {
            Check.ArgumentNotNullOrWhitespace(resticPath, nameof(resticPath));
            Check.ArgumentNotNullOrWhitespace(repositoryPath, nameof(repositoryPath));

            ResticPath = resticPath;
            RepositoryPath = repositoryPath;
            Password = password;
            Environment = environment;
        }

        /// <summary>
        /// Static and process-wide: once set, every command goes through this runner, which skips
        /// the repository lock, the unlock retry and the --json suffix added in Process.
        /// </summary>
        public static IProcessRunner? ProcessRunner { private get; set; }

        protected string ResticPath { get; }
        protected string RepositoryPath { get; }
        protected SecureString Password { get; }
        protected IDictionary<string, string>? Environment { get; }

        protected async Task<Result> RunProcess(string arguments, CancellationToken ct)
        {
            var processResult = await RunProcessIntern(arguments, ct);
            return Result.From(processResult);
        }

        protected async Task<Result<TSummary>> RunProcess<TSummary>(string arguments, CancellationToken ct)
        {
            var processResult = await RunProcessIntern(arguments, ct);
            return Result<TSummary>.From(processResult);
        }

        /// <summary>
        /// Status callbacks run while restic is still writing output, before the returned task
        /// completes. The summary is still taken from the last stdout line.
        /// </summary>
        public async Task<Result<TSummary>> RunProcess<TSummary, TStatus>(string arguments, Action<TStatus> onStatus,
            CancellationToken ct)
        {
            // Every stdout line is parsed; lines whose message_type is "status" become progress
            // callbacks and all others are skipped. A line that is not valid JSON is skipped too.
            var processResult = await RunProcessIntern(arguments, ct, json =>
            {
                try
                {
                    JsonDocument document = JsonDocument.Parse(json);
                    // Non-object roots, such as arrays or numbers, and objects without
                    // message_type are skipped without a callback.
                    if (document.RootElement is { ValueKind: JsonValueKind.Object } element &&
                        element.TryGetProperty("message_type", out var typeElement) &&
                        typeElement.GetString() == "status")
                    {
                        // A status line that parses but deserializes to null is skipped, so
                        // onStatus never receives null.
                        var status = JsonSerializer.Deserialize<TStatus>(json, SerializerOptions);
                        if (status is not null)
                        {
                            onStatus(status);
                        }
                    }
                }
                catch (JsonException)
                {
                }
            });

            return Result<TSummary>.From(processResult);
        }

        protected async Task<Process.ProcessResult> RunProcessIntern(string arguments, CancellationToken ct, 
            Action<string>? onMessage = null)
        {
            // When a runner is set it receives this command and the raw arguments, and the
            // cancellation check below is skipped.
            if (ProcessRunner is not null)
            {
                return await ProcessRunner.RunProcess(this, arguments, ct, onMessage);
            }

            // Fails fast on an already cancelled token before any Process object is built.
            ct.ThrowIfCancellationRequested();
            Process process = new Process(ResticPath, RepositoryPath, arguments, Password, Environment);
            return await process.Run(ct, onMessage);
        }
    }

    public record Result(ExitCode ExitCode)
    {
        internal static Result From(Process.ProcessResult processResult)
        {
            var result = new Result(processResult.ExitCode);
            // Success leaves ErrorText and ErrorItems null. Failure joins the stderr lines into
            // ErrorText only, and the base class never fills ErrorItems.
            if (processResult.IsSuccess)
            {
                return result;
            }

            result.SetFailure(processResult.StdErr);

            return result;
        }
        
        protected virtual void SetFailure(IReadOnlyList<string> errorLines)
        {
            // Lines are joined with "\n" and trailing newlines removed, so ["a", "b", ""] becomes
            // "a\nb".
            ErrorText = string.Join("\n", errorLines).TrimEnd('\n');
        }

        public string? ErrorText { get; protected set; }
        public IReadOnlyList<(string Message, string Item)>? ErrorItems => ErrorItemList;
        protected List<(string Message, string Item)>? ErrorItemList;

        [MemberNotNullWhen(false, nameof(ErrorText), nameof(ErrorItems))]
        public bool IsSuccess => ExitCode == ExitCode.Success;
    }

    public sealed record Result<TMessage> : Result
    {
        /// <summary>
        /// On success the last stdout line is deserialized; with no stdout lines, Last throws
        /// InvalidOperationException. Stderr is passed in every case, so the constructor parses it
        /// even on success.
        /// </summary>
        internal new static Result<TMessage> From(Process.ProcessResult processResult) => new(
            processResult.ExitCode,
            processResult.IsSuccess
                ? JsonSerializer.Deserialize<TMessage>(processResult.StdOutLines.Last(), SerializerOptions)
                : default,
            processResult.StdErr);

        public Result(ExitCode exitCode, TMessage? message, IReadOnlyList<string>? stdErr = null)
            : base(exitCode)
        {
            ExitCode = exitCode;
            Message = message;
            // Any non-null stderr list triggers SetFailure, whatever the exit code.
            if (stdErr != null)
            {
                SetFailure(stdErr);
            }
        }

        public TMessage? Message { get; init; }

        protected override void SetFailure(IReadOnlyList<string> stdErr)
        {
            // The list is replaced on each call. Lines with message_type "error" become error
            // items, and every other line feeds ErrorText through the base method.
            ErrorItemList = new List<(string Message, string Item)>();
            var exitErrors = new List<string>();
            foreach (var line in stdErr)
            {
                if (TryParseJsonError(line, out var errorMessage, out var exitError))
                {
                    // A nested error.message takes precedence over the top-level message. If both
                    // are null the line is dropped, and a missing item becomes an empty string.
                    var message = errorMessage.Error?.Message ?? errorMessage.Message;
                    if (message is not null)
                    {
                        ErrorItemList.Add((message, errorMessage.Item ?? string.Empty));
                    }
                }
                else
                {
                    // Example: {"message_type":"exit_error","code":1,"message":"x"} adds "x",
                    // while a plain-text line that is not JSON is added unchanged.
                    exitErrors.Add(exitError?.Message ?? line);
                }
            }

            base.SetFailure(exitErrors);
        }

        private static bool TryParseJsonError(string line, [NotNullWhen(true)] out ErrorMessage? errorMessage,
            out ExitErrorMessage? exitError)
        {
            try
            {
                errorMessage = JsonSerializer.Deserialize<ErrorMessage>(line, SerializerOptions);
                // Any JSON that is not typed "error", such as an exit_error object or the literal
                // null, clears errorMessage so the line is tried as an exit error.
                if (errorMessage?.MessageType != "error")
                {
                    errorMessage = null;
                }

                // exitError is filled only for non-error JSON lines. Text that is not JSON throws
                // JsonException, which leaves both outputs null.
                exitError = errorMessage is null
                    ? JsonSerializer.Deserialize<ExitErrorMessage>(line, SerializerOptions)
                    : null;
            }
            catch (JsonException)
            {
                errorMessage = null;
                exitError = null;
            }

            // True only for lines typed "error". Callers use exitError only when this returns
            // false.
            return errorMessage is not null;
        }
    }

    public record UnknownMessage(string MessageType, string Json);

    public record Error(string Message);

    public record ErrorMessage(
        string MessageType,
        string? Message,
        Error? Error,
        string? During,
        string? Item);

    public record ExitErrorMessage(string MessageType, int Code, string Message);

    public record SnapshotInfo(
        string Id,
        DateTime Time,
        string? Parent,
        string Tree,
        string[] Paths,
        string Hostname,
        string? Username,
        uint? Uid,
        uint? Gid,
        string[]? Excludes,
        string[]? Tags,
        string ProgramVersion,
        SnapshotSummary? Summary);

    public record SnapshotSummary(
        string[] Paths,
        DateTime BackupStart,
        DateTime BackupEnd,
        ulong FilesNew,
        ulong FilesChanged,
        ulong FilesUnmodified,
        ulong DirsNew,
        ulong DirsChanged,
        ulong DirsUnmodified,
        long DataBlobs,
        long TreeBlobs,
        ulong DataAdded,
        ulong DataAddedPacked,
        ulong TotalFilesProcessed,
        ulong TotalBytesProcessed,
        double TotalDuration,
        string? SnapshotId);

    /// <summary>
    /// The numbers match restic's process exit codes; Process.Run reacts only to
    /// RepositoryCouldNotBeLocked, and IsSuccess only to Success.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        CommandFailed = 1,
        GoRuntimeError = 2,
        SourceDataNotReadable = 3,
        RepositoryNotFound = 10,
        RepositoryCouldNotBeLocked = 11,
        WrongPassword = 12,
        CommandInterrupted = 130,
    }

    public interface IProcessRunner
    {
        /// <summary>
        /// The arguments received here do not include --json, because Process.RunIntern is the part
        /// that appends it.
        /// </summary>
        Task<Process.ProcessResult> RunProcess(Command command, string arguments, CancellationToken ct,
            Action<string>? onMessage = null);
    }
}
