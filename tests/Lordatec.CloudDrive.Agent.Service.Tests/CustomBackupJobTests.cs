/*
 * Runs the custom backup features end to end: a ServiceHarness whose custom backup clients call a
 * FakeCloud serving BackupCloud's in-memory routes, with restic repositories under a local folder.
 * Each test gets a fresh temporary root that holds the source tree, the repositories and any
 * restore targets. InitializeAsync creates the user's key and the source tree, and DisposeAsync
 * removes it all. Tests either send MediatR requests through the harness or drive a dashboard
 * model built by Dashboard. They then check BackupCloud's stored JSON, the service's state
 * listings and the restored files. A bUnit test of the file filter page follows.
 */
using System.Text.Json.Nodes;
using Bunit;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Agent.Service.Dashboard;
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Lordatec.CloudDrive.Agent.Service.WebClient;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using static Lordatec.CloudDrive.Agent.Service.Integrity.RunIntegrityCheck;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The custom backup jobs as the dashboard starts them, with restic on a local repository per
/// backup and a cloud that keeps the backups in memory. Not beside other tests: the service keeps
/// the backups' states in one table per process, which every listing of backups refills.
/// </summary>
[CollectionDefinition(nameof(CustomBackupJobTests), DisableParallelization = true)]
[Collection(nameof(CustomBackupJobTests))]
public sealed class CustomBackupJobTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new instance of the class for every test, so each test gets its own source,
    /// storage and target folders below this root.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("custom-jobs-").FullName;
    /// <summary>
    /// Holds the backups as the JSON that the fake cloud returns. Tests read it and change it
    /// directly, and take a lock on Backups wherever the service may be using the routes at the
    /// same time.
    /// </summary>
    private readonly BackupCloud _cloud = new();
    private readonly FakeCloud _host;
    private readonly ServiceHarness _service;
    /// <summary>
    /// Collects the stage of every SynchronizationProgressNotification. ProgressRecorder adds to it
    /// under a lock on the list.
    /// </summary>
    private readonly List<SynchronizationStage> _stages = [];

    public CustomBackupJobTests()
    {
        // The cloud is started before the harness because the harness builds its clients on the
        // cloud's address, which is only known once the cloud is listening.
        _host = new FakeCloud(_cloud.Map);
        // The restic storage setting puts every repository under "storage" in the root, in a
        // folder named by the backup's uid. The configure callback maps each custom backup
        // interface onto the scoped CustomBackupsClient, so all calls within one scope share one
        // client. It runs after the harness's own registrations, so these are the ones resolved.
        _service = new ServiceHarness(_host, settings: new() { ["Restic:StorageUrl"] = Path.Combine(_root, "storage") }, configure: services => services
            .AddScoped<AddBackup.IAddCustomBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<UpdateBackup.IUpdateCustomBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<DeleteBackup.IDeleteCustomBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<InitializeBackup.IInitializeCustomBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<SynchronizeBackup.ISynchronizeBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<ReinitializeBackup.IResetCustomBackup>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddScoped<IGetRestoreSasUri>(s => s.GetRequiredService<CustomBackupsClient>())
            .AddSingleton<INotificationHandler<SynchronizationProgressNotification>>(new ProgressRecorder(_stages)));
    }

    /// <summary>
    /// The folder that every backup in these tests points at.
    /// </summary>
    private string Source => Path.Combine(_root, "source");

    /// <summary>
    /// The key is created before any backup is added. The tree has a.txt ("first"), sub/b.bin and
    /// skip/c.txt, and the "skip" exclude filter keeps the skip folder out of every backup.
    /// </summary>
    public async Task InitializeAsync()
    {
        await _service.CreateKey();
        Directory.CreateDirectory(Path.Combine(Source, "sub"));
        File.WriteAllText(Path.Combine(Source, "a.txt"), "first");
        Directory.CreateDirectory(Path.Combine(Source, "skip"));
        File.WriteAllText(Path.Combine(Source, "skip", "c.txt"), "excluded");
        // A fixed seed gives the same 300,000 random bytes in every run. The size assertions
        // expect the stored repository to end up larger than this.
        var data = new byte[300_000];
        new Random(1).NextBytes(data);
        File.WriteAllBytes(Path.Combine(Source, "sub", "b.bin"), data);
    }

    [Fact]
    public async Task AddedBackupIsRegisteredAtTheCloudAndItsRepositoryInitialized()
    {
        // The cloud's add route stores the scheduled time formatted as HH:mm:ss, so 2:30 comes
        // back as "02:30:00".
        await _service.Send(new AddBackup.Request("Documents", Source, "skip", new TimeOnly(2, 30)));

        var backup = Assert.Single(_cloud.Backups.Values);
        Assert.Equal(("Documents", Source, "skip", "02:30:00", true), ((string)backup["name"]!, (string)backup["sourcePath"]!,
            (string)backup["excludeFilters"]!, (string)backup["scheduledTime"]!, (bool)backup["isInitialized"]!));
        // The repository folder uses the uid in "N" format (32 hex digits, no hyphens). Restic's
        // "config" file exists only once the repository has been initialized.
        Assert.True(File.Exists(Path.Combine(_root, "storage", ((Guid)backup["uid"]!).ToString("N"), "config")));
    }

    [Fact]
    public async Task BackupFoundUninitializedIsSynchronizableOnceItsUserConfirmsTheSetup()
    {
        // The state listing that the dashboard sends next reads the changed flag back from the
        // cloud.
        var backup = await AddInitialized();
        // As the cloud answers a newly provisioned agent for backups that were there before it.
        lock (_cloud.Backups)
            _cloud.Backups[backup.Uid]["isInitialized"] = false;
        var row = (await Dashboard()).Backups[0];
        Assert.False(row.CanSynchronize);

        // Yes confirms every dialog the setup shows. ShowAvailableSourceData then posts to the
        // initialize route, and the cloud's flag turns true.
        var setup = Assert.IsType<InitializeBackupModel>(row.InitializeBackupModel);
        setup.ShowDialogs = new Yes();
        await setup.ShowAvailableSourceData();

        Assert.True((bool)_cloud.Backups[backup.Uid]["isInitialized"]!);
        // A second dashboard is built because a dashboard's rows come from the single listing
        // taken when it was built.
        Assert.True((await Dashboard()).Backups[0].CanSynchronize);
    }

    [Fact]
    public async Task SynchronizationOnDemandShowsProgressThenTheLastSynchronizationAndSize()
    {
        var backup = await AddInitialized();

        await Synchronize(backup);

        // The listing holds one state per backup at the cloud.
        var state = Assert.Single(await _service.Send(new GetBackupStates.Request()));
        Assert.Null(state.SynchronizationFailure);
        Assert.NotNull(state.Info.LastSynchronizedAt);
        // Synchronize has already completed Finalized, so this await returns at once with the size
        // the service reported at the end of the run.
        Assert.Equal((await _cloud.Finalized.Task).NewBackupSize, state.Info.TotalSize);
        Assert.True(state.Info.TotalSize > 300_000);
        Assert.Contains(SynchronizationStage.Preparing, _stages);
        Assert.Contains(SynchronizationStage.Synchronizing, _stages);
    }

    /// <summary>
    /// The source error comes from deleting the source folder. The quota error comes from a quota
    /// of 1000 bytes: the sync start route answers 507 because the new size, above 300,000, exceeds
    /// it.
    /// </summary>
    [Theory]
    [InlineData(typeof(SourcePathError))]
    [InlineData(typeof(QuotaReachedError))]
    public async Task FailedSynchronizationIsShownWithItsError(Type error)
    {
        var backup = await AddInitialized();
        if (error == typeof(SourcePathError))
            Directory.Delete(Source, true);
        else
            _cloud.Quota = 1000;

        // The request is sent directly rather than through Synchronize, because that helper
        // asserts that the run ends without an error.
        await _service.Send(new StartSynchronization.Request(backup));

        // Single throws InvalidOperationException while no state carries a failure yet. Until
        // swallows that exception and polls again.
        var state = await Until(async () => (await _service.Send(new GetBackupStates.Request())).Single(s => s.SynchronizationFailure != null));
        Assert.IsType(error, Assert.Single(state.SynchronizationFailure!.Errors));
        // The finalize route sets lastSynchronizedUtc only when it receives a size, so a failed
        // run leaves it empty.
        Assert.Null(state.Info.LastSynchronizedAt);
    }

    [Fact]
    public async Task ChangedSettingsOfTheWizardAreSavedAtTheCloud()
    {
        await AddInitialized();
        var dashboard = await Dashboard();

        // The wizard opens on the name page. Two calls to Next reach the file filter page, and one
        // more reaches the scheduled time page.
        dashboard.ConfigureBackup(dashboard.Backups[0]);
        var wizard = dashboard.ConfigurationWizard!;
        ((EditBackupNameModel)wizard.CurrentPage).Name = "Renamed";
        await wizard.Next();
        await wizard.Next();
        var filters = (FileFiltersModel)wizard.CurrentPage;
        filters.UseExcludeFilters = true;
        // Each line becomes one filter. The saved string joins them with Path.PathSeparator, which
        // gives "skip;*.tmp" on Windows and "skip:*.tmp" elsewhere.
        filters.ExcludeFilterText = "skip\n*.tmp";
        await wizard.Next();
        ((EditScheduledTimeModel)wizard.CurrentPage).Hour = 23;
        // Only the hour changes, so the minutes stay at 30 and the cloud stores "23:30:00". Saving
        // posts to the update route and closes the wizard.
        await wizard.Save();

        var backup = Assert.Single(_cloud.Backups.Values);
        Assert.Equal(("Renamed", Source, $"skip{Path.PathSeparator}*.tmp", "23:30:00"),
            ((string)backup["name"]!, (string)backup["sourcePath"]!, (string)backup["excludeFilters"]!, (string)backup["scheduledTime"]!));
        Assert.Null(dashboard.ConfigurationWizard);
    }

    [Fact]
    public async Task ConfirmedDeletionRemovesTheBackupAtTheCloud()
    {
        await AddInitialized();
        var dashboard = await Dashboard();
        var answers = new Yes();
        dashboard.ShowDialog = answers;

        await dashboard.DeleteBackup(dashboard.Backups[0]);

        // Exactly one dialog, the confirmation, is shown before the delete request goes out.
        Assert.Single(answers.Titles);
        Assert.Empty(_cloud.Backups);
        // The listing is refilled from the cloud, so the removed backup leaves no state behind.
        Assert.Empty(await _service.Send(new GetBackupStates.Request()));
    }

    [Fact]
    public async Task RestoreToTheChosenPathGivesTheSameFilesAndTheReport()
    {
        await Synchronize(await AddInitialized());
        var dashboard = await Dashboard();
        var target = Path.Combine(_root, "target");

        // RestoreBackup opens the restore model. The target path is set on it before StartRestore
        // runs the restore and waits for it.
        await dashboard.RestoreBackup(dashboard.Backups[0]);
        dashboard.RestoreModel!.TargetPath = target;
        await dashboard.RestoreModel.StartRestore();

        var status = Assert.Single(await _service.Send(new GetRestoreStatus.Request()));
        Assert.True(status.Succeeded);
        Assert.Equal(target, Path.GetDirectoryName(status.ReportFilePath));
        // The report is written into the target folder, and its result line marks success.
        Assert.Contains("- result: successfully completed", File.ReadAllText(status.ReportFilePath!));
        // The files must match byte for byte. The excluded skip folder must be missing from the
        // restore, because it was never backed up.
        foreach (var file in new[] { "a.txt", Path.Combine("sub", "b.bin") })
            Assert.Equal(File.ReadAllBytes(Path.Combine(Source, file)), File.ReadAllBytes(Path.Combine(target, file)));
        Assert.False(Directory.Exists(Path.Combine(target, "skip")));
    }

    [Fact]
    public async Task BackupWhoseScheduledTimeHasComeIsStarted()
    {
        var backup = await AddInitialized();
        // Setting the time to one second ago in local time makes the backup due at the next
        // scheduling pass.
        lock (_cloud.Backups)
            _cloud.Backups[backup.Uid]["scheduledTime"] = DateTime.Now.AddSeconds(-1).ToString("HH:mm:ss");

        // The scheduling request queues the due requests on the RequestScheduler. Popping them
        // through the explicit interface both returns them and empties the queue.
        await _service.Send(new ScheduleSynchronizations.Request());

        var due = ((ScheduleExecution.IRequestScheduler)_service.Get<RequestScheduler>()).PopNextScheduledRequests();
        Assert.Equal(backup.Uid, Assert.IsType<StartSynchronization.Request>(Assert.Single(due)).Backup.Uid);
    }

    [Fact]
    public async Task RestoreWhoseReportCannotBeWrittenDoesNotBlockTheNextRestore()
    {
        await Synchronize(await AddInitialized());
        var backup = (await _service.Send(new GetBackupStates.Request())).Single().Info;
        var notAFolder = Path.Combine(_root, "file");
        // A file stands where the target folder should be, so this restore cannot write its report
        // there.
        File.WriteAllText(notAFolder, "x");

        // ThrowsAnyAsync accepts any exception type, including derived ones.
        await Assert.ThrowsAnyAsync<Exception>(() => _service.Send(new RestoreBackup.Request { Backup = backup, TargetPath = notAFolder, BackupPath = Source }));
        var target = Path.Combine(_root, "target");
        await _service.Send(new RestoreBackup.Request { Backup = backup, TargetPath = target, BackupPath = Source });

        // After both attempts the status list holds a single entry, and that entry reports
        // success.
        Assert.True(Assert.Single(await _service.Send(new GetRestoreStatus.Request())).Succeeded);
        Assert.True(File.Exists(Path.Combine(target, "a.txt")));
    }

    [Fact]
    public async Task RestoreIntoATargetPathEndingInABackslashRestoresThere()
    {
        await Synchronize(await AddInitialized());
        var backup = (await _service.Send(new GetBackupStates.Request())).Single().Info;
        // As a drive root such as D:\ ends; on Linux the backslash is part of the folder's name.
        var target = Path.Combine(_root, "target") + "\\";

        await _service.Send(new RestoreBackup.Request { Backup = backup, TargetPath = target, BackupPath = Source });

        Assert.True(Assert.Single(await _service.Send(new GetRestoreStatus.Request())).Succeeded);
        Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
    }

    [Fact]
    public async Task RestoreCanceledOnTheDashboardStopsWithoutReport()
    {
        await Synchronize(await AddInitialized());
        // The dashboard loads its backups before its view hands it the dialogs.
        var dashboard = await Dashboard();
        var answers = new Yes();
        dashboard.ShowDialog = answers;
        var target = Path.Combine(_root, "target");
        await dashboard.RestoreBackup(dashboard.Backups[0]);
        dashboard.RestoreModel!.TargetPath = target;

        // The restore is started without awaiting it, so that it can be cancelled while it runs.
        var restore = dashboard.RestoreModel.StartRestore();
        // Until polls until RestoreControl lists a running restore. The dashboard receives that
        // status so its row can offer cancellation.
        dashboard.SetRestoreStatus(await Until(() => Task.FromResult(_service.Get<RestoreControl>().GetStatusOfAllRunning().SingleOrDefault())));
        // Yes confirms the cancellation, and awaiting the task then waits for the restore to stop.
        await dashboard.Backups[0].AskForRestoreCancellation();
        await restore;

        // The only dialog shown is the cancellation's confirmation, and no report file named
        // restore_*.txt is left in the target.
        Assert.Single(answers.Titles);
        Assert.Empty(Directory.GetFiles(target, "restore_*.txt"));
    }

    [Fact]
    public async Task DamagedRepositoryIsMarkedCorruptedAndTheNextSynchronizationReinitializesIt()
    {
        var backup = await AddInitialized();
        await Synchronize(backup);
        // This listing refreshes the service's state table from the cloud after the run.
        await _service.Send(new GetBackupStates.Request());
        // Deleting every file under the repository's data folder removes the pack files, so
        // restic's check of the repository fails.
        foreach (var pack in Directory.GetFiles(Path.Combine(_root, "storage", backup.Uid.ToString("N"), "data"), "*", SearchOption.AllDirectories))
            File.Delete(pack);

        // The integrity check lists every backup with its SAS URI through the prepare check route.
        // It then posts the corrupted flag, which the cloud stores on the backup.
        await _service.Get<ICheckCustomBackups>().CheckAllBackups(CancellationToken.None);
        Assert.True((bool)_cloud.Backups[backup.Uid]["isCorrupted"]!);

        // The run starts from the fresh state, which is marked corrupted. The cloud's reset route
        // moves the backup to a new uid with its size at zero and the corrupted flag cleared.
        await Synchronize((await _service.Send(new GetBackupStates.Request())).Single().Info);

        var reinitialized = (await _service.Send(new GetBackupStates.Request())).Single().Info;
        Assert.NotEqual(backup.Uid, reinitialized.Uid);
        Assert.False(reinitialized.IsCorrupted);
        Assert.True(reinitialized.TotalSize > 300_000);
        // The new repository is checked directly, using the same SAS URI the cloud gives for that
        // uid.
        Assert.True(await _service.Get<CustomBackupStorage>().CheckBackup(reinitialized, BackupCloud.SasUri(reinitialized.Uid), CancellationToken.None));
    }

    /// <summary>
    /// Adds a backup of the source folder without its "skip" folder, which the cloud answers initialized.
    /// </summary>
    private async Task<CustomBackupInfo> AddInitialized()
    {
        await _service.Send(new AddBackup.Request("Documents", Source, "skip", new TimeOnly(2, 30)));
        // Single holds only while the test has added exactly one backup.
        return (await _service.Send(new GetBackupStates.Request())).Single().Info;
    }

    /// <summary>
    /// Starts the synchronization as the dashboard does and waits until the cloud is told its end.
    /// </summary>
    private async Task Synchronize(CustomBackupInfo backup)
    {
        // A new source is set before each start, so the wait below sees this run's finalize and
        // not an earlier one. Asynchronous continuations let the route handler's TrySetResult
        // return, so the reply is sent without waiting for the test's code.
        _cloud.Finalized = new(TaskCreationOptions.RunContinuationsAsynchronously);
        await _service.Send(new StartSynchronization.Request(backup));
        // WaitAsync throws a TimeoutException if the cloud is not told that the run ended within
        // one minute.
        var finalized = await _cloud.Finalized.Task.WaitAsync(TimeSpan.FromMinutes(1));
        Assert.Null(finalized.ErrorMessage);
        // Until needs a non-null result. The lambda gives "" once the backup no longer has a
        // progress state, and null while it still has one.
        await Until(() => Task.FromResult(_service.Get<SynchronizationControl>().GetProgressState(backup.Uid) == null ? "" : null));
    }

    private async Task<CustomBackupsModel> Dashboard()
    {
        // The dashboard model gets its rows from one state listing passed to Update.
        var dashboard = new CustomBackupsModel(() => [], _service.Get<ISendRequest>(), _service.Get<Common.Logging.ILogger<CustomBackupsModel>>());
        dashboard.Update(await _service.Send(new GetBackupStates.Request()));
        return dashboard;
    }

    /// <summary>
    /// Polls every 50 ms for up to 601 tries, about 30 seconds plus the time the calls take, and
    /// returns the first non-null value. InvalidOperationException counts as "not yet" until the
    /// last try, where the filter lets it through. A null on the last try fails with "timed out".
    /// </summary>
    private static async Task<T> Until<T>(Func<Task<T?>> get)
    {
        for (var i = 0; ; i++)
        {
            try
            {
                if (await get() is { } value)
                    return value;
            }
            catch (InvalidOperationException) when (i < 600)
            {
            }
            Assert.True(i < 600, "timed out");
            await Task.Delay(50);
        }
    }

    public async Task DisposeAsync()
    {
        // The harness goes first, since it stops the service's watchers and closes its database.
        // The cloud stops next, and the root, with its repositories and restore targets, is
        // deleted last.
        _service.Dispose();
        await _host.DisposeAsync();
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// The user who confirms and answers yes.
    /// </summary>
    private sealed class Yes : IShowDialogs
    {
        /// <summary>
        /// The titles of the dialogs shown, in the order they were shown.
        /// </summary>
        public List<string?> Titles { get; } = [];

        public Task<T> Show<T>(IDialogModel<T> dialog)
        {
            Titles.Add(dialog.Title);
            // A ConfirmDialogModel is answered with true and any other dialog with
            // QuestionDialogResult.Yes. The cast to T fails for a dialog whose result type is
            // neither bool nor QuestionDialogResult.
            return Task.FromResult((T)(dialog is ConfirmDialogModel ? true : (object)QuestionDialogResult.Yes));
        }
    }

    private sealed class ProgressRecorder(List<SynchronizationStage> stages) : INotificationHandler<SynchronizationProgressNotification>
    {
        public Task Handle(SynchronizationProgressNotification notification, CancellationToken ct)
        {
            // A notification without progress is recorded as Canceled.
            lock (stages)
                stages.Add(notification.Progress?.Stage ?? SynchronizationStage.Canceled);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The cloud's custom backup routes, the backups kept as the replies it gives.
    /// </summary>
    private sealed class BackupCloud
    {
        /// <summary>
        /// Keyed by backup uid. Every route handler takes a lock on this dictionary while it reads
        /// or changes it.
        /// </summary>
        public Dictionary<Guid, JsonObject> Backups { get; } = [];
        /// <summary>
        /// With the maximum as the default, every sync start is accepted until a test lowers the
        /// quota.
        /// </summary>
        public long Quota { get; set; } = long.MaxValue;
        /// <summary>
        /// The finalize route completes this with TrySetResult, so only the first finalize after
        /// each reset is kept.
        /// </summary>
        public TaskCompletionSource<FinalizeSynchronizationBody> Finalized { get; set; } = new();

        /// <summary>
        /// The same uid always gives the same URI, so a test can rebuild the URI the cloud handed
        /// out.
        /// </summary>
        public static Uri SasUri(Guid uid) => new($"http://account.blob.localhost/{uid:N}?sv=2018-03-28&sr=c&sp=racwdl&sig=x");

        public void Map(WebApplication app)
        {
            // Each backup is deep-cloned because a JsonNode can belong to only one parent. The
            // clones also keep the stored nodes out of the serialization, which runs after the
            // lock is released.
            app.MapGet(CustomBackupRoutes.CustomBackupRoute, () => Locked(() => Results.Json(new JsonArray(Backups.Values.Select(b => b.DeepClone()).ToArray()))));
            app.MapPost(CustomBackupRoutes.CustomBackupRoute, (AddCustomBackupBody body) => Locked(() =>
            {
                // A newly added backup is answered as initialized and not corrupted, with no size
                // and no synchronization yet.
                Backups[body.BackupUid] = new JsonObject
                {
                    ["uid"] = body.BackupUid, ["name"] = body.BackupName, ["sourcePath"] = body.SourcePath, ["excludeFilters"] = body.ExcludeFilters,
                    ["scheduledTime"] = body.ScheduledTime.ToString("HH:mm:ss"), ["totalSize"] = 0, ["createdUtc"] = DateTime.UtcNow,
                    ["lastSynchronizedUtc"] = null, ["encryptedPassword"] = body.EncryptedPassword, ["isInitialized"] = true,
                    ["isCorrupted"] = false, ["restorePath"] = null
                };
                return Results.Created(SasUri(body.BackupUid), Backups[body.BackupUid].DeepClone());
            }));
            // Only the four fields the wizard edits are changed.
            app.MapPost(CustomBackupRoutes.CustomBackupRouteTemplate, (Guid uid, UpdateCustomBackupBody body) => Update(uid, new()
            {
                ["name"] = body.BackupName, ["sourcePath"] = body.SourcePath, ["excludeFilters"] = body.ExcludeFilters,
                ["scheduledTime"] = body.ScheduledTime.ToString("HH:mm:ss")
            }));
            // Answers 200 when the backup existed and 404 when it did not.
            app.MapDelete(CustomBackupRoutes.CustomBackupRouteTemplate, (Guid uid) => Locked(() => Backups.Remove(uid) ? Results.Ok() : Results.NotFound()));
            app.MapPost(CustomBackupRoutes.CustomBackupInitializeRouteTemplate, (Guid uid, InitializeCustomBackupBody body) =>
                Update(uid, new() { ["isInitialized"] = body.IsInitialized, ["restorePath"] = body.RestorePath }));
            // The body is a bare JSON bool.
            app.MapPost(CustomBackupRoutes.CustomBackupCorruptedRouteTemplate, (Guid uid, [FromBody] bool isCorrupted) => Update(uid, new() { ["isCorrupted"] = isCorrupted }));
            // These three routes answer 201 with the backup's SAS URI as the location and no body.
            foreach (var route in new[] { CustomBackupRoutes.CustomBackupSyncPrepareRouteTemplate, CustomBackupRoutes.CustomBackupRestoreStatsRouteTemplate,
                         CustomBackupRoutes.CustomBackupRestoreStartRouteTemplate })
                app.MapPost(route, (Guid uid) => Results.Created(SasUri(uid), null));
            // The example trace: with Quota at 1000 and a reported size above 300,000, the reply
            // is 507 with X-Storage-Limit "1000" and X-Storage-Used "0". Otherwise the stored
            // backup is returned unchanged.
            app.MapPost(CustomBackupRoutes.CustomBackupSyncStartRouteTemplate, (HttpContext context, Guid uid, [FromBody] long newBackupSize) =>
            {
                if (newBackupSize <= Quota)
                    return Update(uid, new());
                context.Response.Headers["X-Storage-Limit"] = Quota.ToString();
                context.Response.Headers["X-Storage-Used"] = "0";
                return Results.StatusCode(StatusCodes.Status507InsufficientStorage);
            });
            app.MapPost(CustomBackupRoutes.CustomBackupSyncFinalizeRouteTemplate, (Guid uid, FinalizeSynchronizationBody body) =>
            {
                // With a size, the route stores it and the time of synchronization; a null size
                // changes nothing. Finalized is completed only after the update, so a test that
                // awaits it sees the stored state already changed.
                var reply = Update(uid, body.NewBackupSize is { } size ? new() { ["totalSize"] = size, ["lastSynchronizedUtc"] = DateTime.UtcNow } : new());
                Finalized.TrySetResult(body);
                return reply;
            });
            // The stored object moves to the new uid and keeps its name, path, filters, time and
            // initialized flag. Update takes the lock again inside Locked, which works because C#
            // locks are re-entrant.
            app.MapPost(CustomBackupRoutes.CustomBackupResetRouteTemplate, (Guid uid, ResetCustomBackupBody body) => Locked(() =>
            {
                Backups.Remove(uid, out var backup);
                Backups[body.NewBackupUid] = backup!;
                Update(body.NewBackupUid, new()
                {
                    ["uid"] = body.NewBackupUid, ["encryptedPassword"] = body.NewPassword, ["totalSize"] = 0, ["createdUtc"] = DateTime.UtcNow,
                    ["lastSynchronizedUtc"] = null, ["isCorrupted"] = false
                });
                return Results.Created(SasUri(body.NewBackupUid), backup!.DeepClone());
            }));
            // Returns every backup together with its SAS URI, for the integrity check.
            app.MapPost(CustomBackupRoutes.CustomBackupPrepareCheckRoute, () => Locked(() =>
                Results.Json(Backups.Values.Select(b => new { backup = b.DeepClone(), sasUri = SasUri((Guid)b["uid"]!) }).ToArray())));
        }

        /// <summary>
        /// Sets each given field and returns a clone of the result; an empty set of changes just
        /// returns the backup. An unknown uid makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private IResult Update(Guid uid, Dictionary<string, JsonNode?> changes) => Locked(() =>
        {
            foreach (var (name, value) in changes)
                Backups[uid][name] = value;
            return Results.Json(Backups[uid].DeepClone());
        });

        private IResult Locked(Func<IResult> answer)
        {
            lock (Backups)
                return answer();
        }
    }
}

/// <summary>
/// The wizard's file filter page as the browser renders it.
/// </summary>
public sealed class FileFiltersViewTests : BunitContext
{
    [Fact]
    public async Task TurningTheExcludeFiltersOnFocusesTheirTextArea()
    {
        // In loose mode, JS interop calls that no test has set up return default results instead
        // of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The service's start sets up validation, which every edit model checks.
        using var service = new ServiceHarness(null);
        // The filter model starts with no exclude filter text.
        var filters = new FileFiltersModel(string.Empty);
        // The wizard's path page hands its path on.
        filters.InitializeSourcePath(Path.GetTempPath());
        var view = Render<FileFiltersView>(p => p.Add(v => v.Model, filters));

        // InvokeAsync runs the change on the renderer's dispatcher, where the re-render that
        // follows it also runs.
        await view.InvokeAsync(() => filters.UseExcludeFilters = true);

        // Waits up to 50 × 100 ms for the page's first focus call through JS interop.
        for (var i = 0; i < 50 && JSInterop.Invocations["lordatecFocusElement"].Count == 0; i++)
            await Task.Delay(100);
        // The text area's own focus call names its element, as the first call must have.
        await view.InvokeAsync(() => ((IFocusTarget)view.FindComponent<TextAreaField>().Instance).FocusAsync(JSInterop.JSRuntime));
        // Each recorded call's first argument is the ElementReference of the element being
        // focused. Two calls with equal ids show that the first call targeted the text area.
        var focused = JSInterop.Invocations["lordatecFocusElement"].Select(i => ((ElementReference)i.Arguments[0]!).Id).ToList();
        Assert.Equal(2, focused.Count);
        Assert.Equal(focused[1], focused[0]);
    }
}
