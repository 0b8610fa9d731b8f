/*
 * Screen model for a running restore. It loads the restore status once on initialize, then keeps
 * its stage list, warning, target path and download progress current from mediator notifications.
 * It calls NotifyChanges after each change. Cancellation goes through a three-step state machine
 * with a yes/no dialog. NavigateHome is raised when the setup check reports an error, when the
 * VistaSoft config reports a setup error, or when the agent is outdated; initialization stops
 * early in the setup-error case.
 */
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

/// <summary>
/// Main screen when a restore is running
/// </summary>
public sealed class RestoreScreen : Screen,
	IObserveNotificationAsync<RestoreStatusChangedNotification>,
	IObserveNotificationAsync<DownloadStateChangedNotification>,
	IObserveNotificationAsync<VistaSoftConfigChangedNotification>,
	IObserveNotificationAsync<AgentOutdatedNotification>
{
	/// <summary>
	/// Starts at NotAsked, the enum's first member.
	/// </summary>
	private CancellationState _cancellationState;
	public RestoreScreen(ISendRequest sender) : base(sender)
	{
	}

	/// <summary>
	/// NotAsked moves to AskedForConfirmation in AskForCancellation. From there it moves to
	/// Confirmed in CancelRestore, or back to NotAsked in ContinueRestore.
	/// </summary>
	private enum CancellationState
	{
		NotAsked,
		AskedForConfirmation,
		Confirmed
	}

	public FileTransferModel Download { get; } = new();
	public IReadOnlyList<StageStatus> Stages { get; private set; } = [];

	private bool CanCancel => !IsCompleted && !IsCanceled;
	/// <summary>
	/// SingleOrDefault throws if the status holds two download stages. With no download stage the
	/// result is false.
	/// </summary>
	private bool CurrentStageIsDownload => Stages.SingleOrDefault(ss => ss.StageType == typeof(DownloadFilesStage))?.IsCurrent == true;
	public bool CanAskForCancellation => CanCancel && _cancellationState == CancellationState.NotAsked;
	/// <summary>
	/// Becomes false once the restore completes, even if the dialog state is still
	/// AskedForConfirmation.
	/// </summary>
	public bool AskedForCancellation => _cancellationState == CancellationState.AskedForConfirmation && !IsCompleted;

	public IShowDialogs ShowDialogs { private get; set; } = null!;
	public bool ShowDownloadProgress => Download.TransferIsRunning && CurrentStageIsDownload;
	public bool NavigateHome { get; private set; }

	public string? InfoMessage
	{
		get
		{
			// Completed without cancel asserts that no stage has an error. Errors are accepted
			// only on a canceled run.
			if (IsCompleted && !IsCanceled)
			{
				Check.State(!HasErrors, "Only when canceled we can complete with errors!");
				return Nls["Data restore has been successfully completed."];
			}

			if (!IsCompleted && IsCanceled)
			{
				return Nls["Data restore is being cancelled, please wait..."];
			}

			if (IsCompleted && IsCanceled)
			{
				if (!HasErrors)
				{
					return Nls["Data restore has been successfully cancelled."];
				}

				return Nls["Data restore has been cancelled."];
			}

			// Reached only when neither completed nor canceled, which is exactly when
			// HasInfoMessage is false.
			return null;
		}
	}

	public bool HasInfoMessage => IsCompleted || IsCanceled;
	public RestoreWarning? Warning { get; private set; }
	public bool HasWarning => Warning != null;

	public bool HasErrors => Stages.Any(ss => ss.Error != null);
	/// <summary>
	/// All() on an empty list is true, so before any status arrives this reports completed and
	/// IsCanceled reports false.
	/// </summary>
	public bool IsCompleted => Stages.All(ss => ss.State != RestoreStageState.NotCompleted);

	public bool IsCanceled => Stages.Any(ss => ss.State == RestoreStageState.Canceled);
	public string TargetPath { get; private set; } = null!;

	/// <summary>
	/// Any stage type without an entry here throws, so each new stage class needs a localized name
	/// added.
	/// </summary>
	public string LocalizeStageName(StageStatus stage)
	{
		var stageName = stage.StageType switch
		{
			// @formatter:off
			_ when stage.StageType == typeof(StopUploadStage)                 => Nls["Stop data backup"],
			_ when stage.StageType == typeof(CleanupDownloadedFilesStage)     => Nls["Cleanup downloads"],
			_ when stage.StageType == typeof(DownloadFilesStage)              => Nls["Download files"],
			_ when stage.StageType == typeof(FinalizeRestoreStage)            => Nls["Finalize restore"],
			_ when stage.StageType == typeof(PrepareRestoreStage)             => Nls["Prepare restore"],
			_ when stage.StageType == typeof(ShutDownVistaSoftStage)          => Nls["Shut down VistaSoft"],
			_ when stage.StageType == typeof(RestoreByVistaSoftStage)         => Nls["Restore VistaSoft data"],
			_ when stage.StageType == typeof(StartVistaSoftStage)             => Nls["Start up VistaSoft"],
			_ when stage.StageType == typeof(StartUploadStage)                => Nls["Start data backup"],
			// @formatter:on
			_ => throw new InvalidOperationException($"Unknown stage type: {stage.StageType}")
		};

		return stageName;
	}

	public async Task AskForCancellation()
	{
		Check.Property(CanAskForCancellation, nameof(CanAskForCancellation));

		// Set before the dialog so that CancelRestore and ContinueRestore pass their
		// AskedForCancellation check. It also makes CanAskForCancellation false while the dialog
		// is open.
		_cancellationState = CancellationState.AskedForConfirmation;
		var dialogShownSuccessfully = await ShowDialogs.AskYesNoAsync(
			Nls["Cancel data restore"],
			Nls["Should data restore be stopped and the target folder be deleted?"],
			Nls["Cancel restore"],
			Nls["Continue restore"],
			QuestionDialogResult.Right);
				
		// True takes the "Cancel restore" path. Any other result keeps the restore running and
		// resets the state.
		if (dialogShownSuccessfully)
		{
			await CancelRestore();
		}
		else
		{
			ContinueRestore();
		}

		NotifyChanges();
	}

	public async Task CancelRestore()
	{
		Check.State(AskedForCancellation, "Not asked for confirmation");
		Check.Property(CanCancel, nameof(CanCancel));
		// Confirmed and notified before the request is sent, so the UI already shows no cancel
		// option while the send is awaited.
		_cancellationState = CancellationState.Confirmed;
		NotifyChanges();

		await Sender.Send(new CancelRestoreRequest());
	}

	public void ContinueRestore()
	{
		Check.State(AskedForCancellation, "Not asked for confirmation");
		_cancellationState = CancellationState.NotAsked;
		NotifyChanges();
	}

	public async Task Ok()
	{
		// Throws unless every stage has left NotCompleted.
		Check.State(IsCompleted, message: "Restore must be completed");
		await Sender.Send(new CompleteRestoreRequest());
	}

	protected override async Task OnInitialize()
	{
		// On a setup error, NavigateHome is already set and neither the Download subscription nor
		// the status fetch happens.
		var setupStatusCheckPassed = await CheckSetupStatus();
		if (!setupStatusCheckPassed)
		{
			return;
		}

		SubscribeChanged(Download);

		var status = await Sender.Send(new GetRestoreStatusRequest());
		Check.State(status != null, "Status != null");
		await UpdateRestoreStatus(status);
	}

	private async Task<bool> CheckSetupStatus()
	{
		var setupStatus = await Sender.Send(new GetSetupStatusRequest());
		// Assigned both ways, so a later check can clear a NavigateHome set earlier.
		NavigateHome = setupStatus.HasSetupError;

		return !NavigateHome;
	}

	public async Task On(RestoreStatusChangedNotification notification)
	{
		await UpdateRestoreStatus(notification.Status);
	}

	private async Task UpdateRestoreStatus(RestoreStatus status)
	{
		TargetPath = status.TargetPath;
		Stages = status.Stages;
		Warning = status.Warning;

		// Download statistics are fetched only while the download stage is current; otherwise
		// Download keeps its last values.
		if (CurrentStageIsDownload)
		{
			var state = await Sender.Send(new GetDownloadStateRequest());
			Download.UpdateFromState(state);
		}

		NotifyChanges();
	}

	public async Task On(DownloadStateChangedNotification notification)
	{
		if (!CurrentStageIsDownload)
		{
			return;
		}

		//We cannot reliably use the completed paths of the notification to calculate the new
		// download state. Reason: If the mediator subscribes to the notification, the state is
		// read from the database. But if the download is faster than the projection update,
		// the files would be counted twice. 
		var downloadState = notification.RefreshDownloadStats
			? await Sender.Send(new GetDownloadStateRequest())
			: new FileTransferState
			{
				CurrentPathName = notification.CurrentFile,
				CurrentFileSize = notification.CurrentSize ?? 0,
				RemainingFileCount = Download.RemainingFileCount - (notification.CompletedSize != null ? 1 : 0),
				RemainingDataSize = Math.Max(Download.RemainingDataSize.Value - (notification.CompletedSize ?? 0), 0)
			};

		// Example for the incremental branch: 10 files and 500 bytes remaining, and a notification
		// with CompletedSize 120, gives 9 files and 380 bytes. With CompletedSize null, both
		// counts stay unchanged. Math.Max keeps the data size from going below 0.
		Download.UpdateFromState(downloadState);
	}

	public async Task On(VistaSoftConfigChangedNotification notification)
	{
		// A detected error sends the user home at once. Otherwise CheckSetupStatus recomputes
		// NavigateHome, possibly setting it back to false.
		if (notification.IsVistaSoftSetupErrorDetected)
		{
			NavigateHome = true;
		}
		else
		{
			// User could have resolved setup error, so we need to check the setup status again.
			await CheckSetupStatus();
		}

		NotifyChanges();
	}

	public Task On(AgentOutdatedNotification notification)
	{
		// Runs synchronously and always leaves the screen, whatever the restore state.
		NavigateHome = true;
		NotifyChanges();

		return Task.CompletedTask;
	}
}
