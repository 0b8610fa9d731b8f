/*
 * Restores a custom backup into a target folder and writes a text report there. The handler
 * registers the run with RestoreControl and fetches a restore SAS URI. CustomBackupStorage then
 * downloads either into the target or, for UNC targets, into a local temp folder. In the temp
 * case, IMoveFilesFromTemp moves the files over afterwards. Progress goes to RestoreControl; with
 * a temp folder, the download fills the first half and the move fills the second. The run ends
 * with Finish, or with Cancel when restoring or writing the report throws.
 */
using MediatR;
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public static class RestoreBackup
{
	public sealed class Request : IRequest
	{
		public required CustomBackupInfo Backup { get; init; }
		public required string TargetPath { get; init; }
		public required string BackupPath { get; init; }
	}

	public sealed class Handler : IRequestHandler<Request>
	{
		private readonly IGetRestoreSasUri _getSasUri;
		private readonly CustomBackupStorage _storage;
		private readonly IMoveFilesFromTemp _moveFilesFromTemp;
		private readonly RestoreControl _control;

		public Handler(
			RestoreControl control,
			IGetRestoreSasUri getSasUri,
			CustomBackupStorage storage,
			IMoveFilesFromTemp moveFilesFromTemp)
		{
			_getSasUri = getSasUri;
			_storage = storage;
			_moveFilesFromTemp = moveFilesFromTemp;
			_control = control;
		}

		public async Task Handle(Request request, CancellationToken cancellationToken)
		{
			// Start supplies the start time for the report and the token used from here on; the
			// caller's cancellationToken is not used after this line.
			var (startTime, ct) = await _control.Start(request.Backup, request.TargetPath);
			string? tempPath = null;
			CustomBackupStorage.RestoreResult result;
			try
			{
				if (DataPathValidation.IsUncPath(request.TargetPath))
				{
					// Network share targets are restored into a local temporary folder first and moved afterwards.
					tempPath = Path.Combine(Path.GetTempPath(), $"VistaSoftCloudDrive_Restore_{Guid.NewGuid()}");
				}
				var storageUri = await _getSasUri.GetRestoreSasUri(request.Backup.Uid, IGetRestoreSasUri.Purpose.Restore, ct);
				result = await _storage.RestoreAsync(
					request.Backup,
					tempPath ?? request.TargetPath,
					request.BackupPath,
					storageUri,
					onProgress: progress =>
					{
						// For example, at download progress 0.6 with a temp folder, Advance
						// receives 0.3; without a temp folder it receives 0.6.
						_control.Advance(request.Backup.Uid, progress * (tempPath is null ? 1 : 0.5), ct: ct);
					},
					ct: ct);
				// A cancellation that RestoreAsync did not throw surfaces here, so the catch below
				// returns without a report, Finish or Cancel.
				ct.ThrowIfCancellationRequested();
			}
			catch (OperationCanceledException) { return; }
			catch (Exception)
			{
				// Any failure other than cancellation calls Cancel before the exception
				// propagates.
				await _control.Cancel(request.Backup.Uid);
				throw;
			}

			IMoveFilesFromTemp.Result? moveFilesResult = null;
			// The move runs only when the download into a temp folder succeeded. Otherwise
			// moveFilesResult stays null, which counts as success below.
			if (result.Succeeded && tempPath != null)
			{
				moveFilesResult = _moveFilesFromTemp.MoveFiles(
					sourcePath: tempPath,
					targetPath: request.TargetPath,
					progress: progress =>
					{
						// For example, move progress 0.4 maps to 0.5 + 0.2 = 0.7 overall.
						_control.Advance(request.Backup.Uid, .5 + progress * .5, ct: ct);
					},
					ct: ct);
			}

			string reportFilePath;
			try
			{
				// The report goes to the real target even when a temp folder was used. A failure
				// while writing it cancels the run.
				reportFilePath = await CreateReport(request.Backup, request.TargetPath, tempPath, request.BackupPath, startTime, result, moveFilesResult);
			}
			catch (Exception)
			{
				await _control.Cancel(request.Backup.Uid);
				throw;
			}
			// Success needs a successful restore and a move that either succeeded or did not run.
			bool isSuccessful = result.Succeeded && moveFilesResult?.Succeeded != false;

			// Finish takes a failure flag, hence the negation, together with the report path.
			await _control.Finish(request.Backup.Uid, !isSuccessful, reportFilePath, ct);
		}

		/// <summary>
		/// Writes restore_ddMMyy_HHmmss.txt into targetPath, listing start and finish times, both
		/// paths and the outcome. The finish time is taken when the report is created. File counts
		/// appear only after a successful restore, and per-item errors only after a failed one.
		/// </summary>
		private static async Task<string> CreateReport(
			CustomBackupInfo backup,
			string targetPath,
			string? tempPath,
			string backupPath,
			DateTime startedAt,
			CustomBackupStorage.RestoreResult restoreResult,
			IMoveFilesFromTemp.Result? moveFilesResult)
		{
			var reportTimeStamp = Framework.SystemTime.Now();
			string reportFilePath = Path.Combine(targetPath, $"restore_{reportTimeStamp:ddMMyy_HHmmss}.txt");
			await using var writer = Framework.Common.FileAccess.SystemFile.CreateText(reportFilePath);

			await writer.WriteLineAsync($@"Restore data report for backup ""{backup.Name}""");
			await writer.WriteLineAsync();
			await writer.WriteLineAsync($"- started at: {startedAt:G}");
			await writer.WriteLineAsync($"- finished at: {reportTimeStamp:G}");

			await writer.WriteLineAsync($@"- original data path: ""{backupPath}""");
			await writer.WriteLineAsync($@"- target directory: ""{targetPath}""");

			await writer.WriteAsync("- result: ");
			if (restoreResult.Succeeded)
			{
				// Here the restore succeeded, so a null move result means no temp folder was used
				// and the restore alone counts.
				if (moveFilesResult?.Succeeded != false)
				{
					await writer.WriteLineAsync($"successfully completed");
				}
				else
				{
					// Only the root of the temp path is shown, not the temp folder's full name.
					await writer.WriteLineAsync($@"failed while copying from TEMP on '{Path.GetPathRoot(tempPath)}' with error message ""{moveFilesResult.ErrorMessage}"". Copied {moveFilesResult.FilesCopied} of {moveFilesResult.TotalFiles} files and directories.");
				}
				await writer.WriteLineAsync($"- processed: {restoreResult.Summary.TotalFileCount} files and directories, {restoreResult.Summary.TotalBytes} bytes");
				await writer.WriteLineAsync($"- restored: {restoreResult.Summary.FilesRestored} files and directories, {restoreResult.Summary.BytesRestored} bytes");
			}
			else
			{
				await writer.WriteLineAsync($@"failed with error message ""{restoreResult.ErrorMessage}""");
				// A null ErrorItems collection is treated as empty.
				foreach ((string filePath, string technicalDetail) in restoreResult.ErrorItems ?? [])
				{
					await writer.WriteLineAsync($@"  Could not restore file or directory ""{filePath}"". Technical details: {technicalDetail}");
				}
			}
			await writer.FlushAsync();
			return reportFilePath;
		}
	}

	public interface IMoveFilesFromTemp
	{
		Result MoveFiles(string sourcePath, string targetPath, Action<double> progress, CancellationToken ct);

		/// <summary>
		/// Succeeded is derived from ErrorMessage being null. The attribute lets the compiler treat
		/// ErrorMessage as non-null whenever Succeeded is false.
		/// </summary>
		public record Result(string? ErrorMessage, long TotalFiles, long FilesCopied)
		{
			[System.Diagnostics.CodeAnalysis.MemberNotNullWhen(false, nameof(ErrorMessage))]
			public bool Succeeded => ErrorMessage is null;
		}
	}
}
