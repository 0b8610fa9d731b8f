/*
 * Runs end-to-end scenarios against a ServiceHarness, a fake cloud and generated data layouts
 * shared through the StandIns collection: upload and watching of the data folder, the restore
 * wizard, dashboard errors, a changed institution config, paused uploads, and a cancelled and a
 * failing restore. Most tests start from UploadedAgent, which links a new user through LinkedAgent
 * and waits until the cloud account's file count and byte total match SourceFiles of the data
 * folder. Progress is observed by polling with WaitFor, every 100 ms for about 30 seconds.
 * Responder starts the Python script that answers for the imaging software, and Dispose kills
 * every one started.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Dashboard;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Restore.Wizard;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.Restore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static Lordatec.CloudDrive.Agent.Service.Tests.SetupTests;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// VistaSoft's data (a stubs/VistaSoft layout) uploaded to the cloud stand-in and shown on the
/// dashboard, and restored through the wizard and VistaSoft's side of the hand-off
/// (stubs/VistaSoft/responder.py).
/// </summary>
[Collection(nameof(StandIns))]
public sealed class VistaSoftJobsTests(StandIns standIns) : IDisposable
{
    /// <summary>
    /// 100 × 1024 × 1024 bytes; the dashboard must report it, and the oversize backup is made one
    /// byte larger.
    /// </summary>
    private const long Quota = 104857600;
    /// <summary>
    /// Responders started by this test instance; Dispose kills them, and the cancel test kills them
    /// early before starting one with --fail.
    /// </summary>
    private readonly List<Process> _responders = [];

    [Fact]
    public async Task DataIsUploadedWatchedAndShownOnTheDashboard()
    {
        // Returns only after the initial upload has finished, so the dashboard shows nothing
        // remaining.
        var (agent, data, user) = await UploadedAgent();
        using var _ = agent;
        var dashboard = await Screen<DashboardScreen>(agent);
        Assert.Equal(Quota, dashboard.QuotaBytes.Value);
        Assert.Equal(SourceFiles(data).Sum(f => f.Length), dashboard.TotalDataSizeCloud);
        Assert.Equal(0, dashboard.Upload.RemainingFileCount);
        Assert.False(dashboard.Errors.HasErrors);

        // VistaSoft adds a patient with an image, changes an image and deletes one (its tombstone
        // "<name>.deleted" holds the file's hash).
        var patient = Path.GetDirectoryName(Directory.GetFiles(data, "Patient.json", SearchOption.AllDirectories)[0])!;
        var newPatient = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(patient)!, Guid.NewGuid().ToString())).FullName;
        await File.WriteAllBytesAsync(Path.Combine(newPatient, Guid.NewGuid() + ".dcm"), new byte[5000]);
        // Appending "changed" makes one existing .dcm file 7 bytes longer.
        await File.AppendAllTextAsync(Directory.GetFiles(patient, "*.dcm")[0], "changed");
        var deleted = Directory.GetFiles(patient, "*.jpg")[0];
        // The tombstone is written before the file is deleted, holding the 16-byte MD5 of its
        // content.
        await File.WriteAllBytesAsync(deleted + ".deleted", MD5.HashData(await File.ReadAllBytesAsync(deleted)));
        File.Delete(deleted);

        // The tombstone isn't expected in the cloud: the new image is counted, the changed one at
        // its new size, and the deleted one is gone.
        var expected = SourceFiles(data).Where(f => f.Extension != ".deleted").ToList();
        // Tuple equality compares both the file count and the byte total.
        await WaitFor(async () => (await Cloud(user)) == (expected.Count, expected.Sum(f => f.Length)));
    }

    [Fact]
    public async Task RestoreWizardDownloadsTheDataAndHandsItToVistaSoft()
    {
        var (agent, data, _) = await UploadedAgent();
        using var __ = agent;
        // The layout's root, which holds the data folder and so is never empty.
        var root = Path.GetDirectoryName(data)!;
        var dashboard = await Screen<DashboardScreen>(agent);
        dashboard.RestoreData();
        var wizard = dashboard.RestoreWizard!;
        Assert.False(wizard.IsPageValid);
        var checks = Assert.IsType<ChecksBeforeDownloadModel>(wizard.CurrentPage);
        // The chained assignment sets both confirmations to true, making the first page valid.
        checks.IsVistaSoftUnavailableChecked = checks.IsDataUploadUnavailableChecked = true;
        await wizard.Next();

        // The data folder itself and a folder that isn't empty are refused; an empty one is taken.
        var target = Assert.IsType<SelectTargetDirectoryModel>(wizard.CurrentPage);
        // The target is preset to the data folder itself, which the page refuses.
        Assert.Equal(data, target.SelectedDirectory);
        Assert.False(wizard.IsPageValid);
        target.SelectedDirectory = root;
        Assert.Contains(target.GetValidationErrors(), e => e.Message.EndsWith("Existing path must be empty"));
        target.SelectedDirectory = Directory.CreateDirectory(Path.Combine(root, "Restored")).FullName;
        Assert.True(wizard.IsPageValid);
        // Started before the restore so that the hand-off finds a script answering.
        Responder(root);
        Assert.True(await wizard.StartRestore());

        // Polls the restore screen until it reports completion and keeps the last screen read.
        var restore = await WaitFor(() => Screen<RestoreScreen>(agent), r => r.IsCompleted);
        Assert.False(restore.IsCanceled || restore.HasErrors);
        Assert.EndsWith("Data restore has been successfully completed.", restore.InfoMessage);
        var restored = Directory.EnumerateFiles(target.SelectedDirectory!, "*", SearchOption.AllDirectories)
                                .Where(f => !f.Contains("DBReconstruct")).Select(f => new FileInfo(f)).ToList();
        // The restored names are the source names plus one .dbident, compared in sorted order;
        // with three source files, four names.
        Assert.Equal(SourceFiles(data).Select(f => f.Name).Append(".dbident").Order(), restored.Select(f => f.Name).Order());
        // Each restored file is matched by name to the first data file of that name and compared
        // byte for byte.
        foreach (var file in restored)
            Assert.Equal(await File.ReadAllBytesAsync(Directory.GetFiles(data, file.Name, SearchOption.AllDirectories)[0]),
                         await File.ReadAllBytesAsync(file.FullName));
        // Confirming the finished restore returns to the dashboard, where restoring is offered
        // again.
        await restore.Ok();
        Assert.True((await Screen<DashboardScreen>(agent)).CanRestoreData);
    }

    [Fact]
    public async Task DashboardListsAFullQuotaAndAMissingPath()
    {
        var root = standIns.VistaSoft();
        var plateChecks = Path.Combine(root, "Data", "Server", "QualityControl", "PlateChecks");
        // Without recursion, Directory.Delete requires the folder to be empty.
        Directory.Delete(plateChecks);
        // SetLength sets the size to 104857601 bytes without writing content, one byte over the
        // quota.
        await using (var big = File.Create(Path.Combine(root, "Data", "Backup", "backup_2.dbu")))
            big.SetLength(Quota + 1);
        var (agent, _) = await LinkedAgent(root);
        using var __ = agent;

        // Waits for exactly two error groups; ToDictionary then needs each error type to appear
        // once.
        var dashboard = await WaitFor(() => Screen<DashboardScreen>(agent), d => d.Errors.Groups.Count == 2);
        var groups = dashboard.Errors.Groups.ToDictionary(g => g.ErrorType, g => g.DisplayText);
        Assert.Contains("backup_2.dbu' could not be uploaded, because it is larger", groups[typeof(InsufficientQuotaError).FullName!]);
        Assert.EndsWith($"Path '{plateChecks}' does not exist.", groups[typeof(PathError).FullName!]);
        Assert.Equal(Quota, dashboard.QuotaBytes.Value);
    }

    [Fact]
    public async Task InstitutionReplacedInTheConfigHasItsImagesUploaded()
    {
        var (agent, data, user) = await UploadedAgent();
        using var _ = agent;
        // Counts before the change; the final check expects exactly one file and 4000 bytes more.
        var before = await Cloud(user);

        // VistaSoft's practice is replaced by another one (as many institutions as before) whose
        // images are in a folder of their own; then an image is taken there.
        var institutions = Directory.GetFiles(data, "Institutions.json", SearchOption.AllDirectories)[0];
        var images = Directory.CreateDirectory(Path.Combine(data, "OtherImages")).FullName;
        var config = System.Text.Json.Nodes.JsonNode.Parse(await File.ReadAllTextAsync(institutions))!;
        // Only the first institution changes, keeping the number of institutions: a new Uid and an
        // ImagesPath under the data folder.
        config["Institutions"]![0]!["Institution"]!["Uid"] = Guid.NewGuid().ToString();
        config["Institutions"]![0]!["ImagesPath"] = images;
        await File.WriteAllTextAsync(institutions, config.ToJsonString());
        // Waits until the service lists the new images folder among its directories, so the image
        // written next is in a watched place.
        await WaitFor(() => Task.FromResult(agent.Get<Lordatec.CloudDrive.Agent.Service.LordatecId.IProvideVistaSoftInfo>().GetVistaSoftInfo().VistaSoftDirectories.Contains(images)));
        var patient = Directory.CreateDirectory(Path.Combine(images, Guid.NewGuid().ToString())).FullName;
        await File.WriteAllBytesAsync(Path.Combine(patient, Guid.NewGuid() + ".dcm"), new byte[4000]);

        await WaitFor(async () => (await Cloud(user)) == (before.Files + 1, before.Bytes + 4000));
    }

    [Fact]
    public async Task DeploymentInProgressPausesUploads()
    {
        var (agent, data, user) = await UploadedAgent();
        using var _ = agent;
        var before = await Cloud(user);

        // What DeploymentMonitor does while VistaSoft's deployment holds its mutex and signals.
        agent.Get<UploadLoopPause>().Pause(CancellationToken.None);
        var dashboard = await Screen<DashboardScreen>(agent);
        // While paused, the dashboard shows the pause and offers no restore.
        Assert.True(dashboard.IsPaused);
        Assert.False(dashboard.CanRestoreData);
        var patient = Path.GetDirectoryName(Directory.GetFiles(data, "Patient.json", SearchOption.AllDirectories)[0])!;
        await File.WriteAllBytesAsync(Path.Combine(patient, Guid.NewGuid() + ".dcm"), new byte[3000]);
        // A fixed three-second wait in which nothing may reach the cloud, so the counts stay
        // equal.
        await Task.Delay(3000);
        Assert.Equal(before, await Cloud(user));

        // After resuming, the file written during the pause is uploaded.
        agent.Get<UploadLoopPause>().Resume(CancellationToken.None);
        await WaitFor(async () => (await Cloud(user)) == (before.Files + 1, before.Bytes + 3000));
    }

    [Fact]
    public async Task CancellingARestoreMidwayRollsItBackAndAFailingStageKeepsItsError()
    {
        // Shared with the fake cloud's handlers: the count behind the ids r1, r2 and so on, and
        // the ids whose restore was ended.
        var (restores, finalized) = (0, new List<string>());
        await using var cloud = new FakeCloud(app =>
        {
            app.MapPost(RestoreRoutes.Restores, () => Results.Json(new RestoreInfo { Id = $"r{++restores}", VistaSoftDataUid = Guid.NewGuid() }));
            // Only r1 lists a file, 10 bytes in a single chunk; any other id gets 204 No Content,
            // so the second restore downloads nothing.
            app.MapGet("restore/{id}/files", (string id) => id == "r1"
                ? Results.Json(new RestoreFilesInfo { RestoreFiles = [new() { PathName = "Backup/backup_1.dbu", SourceFileHash = "-", PayloadSize = 10, ChunkSize = 10, SenderPublicKey = "" }] })
                : Results.NoContent());
            // The network is slow: no chunk comes before the user cancels.
            app.MapGet("restore/{id}/{file}/chunk{n:int}", (HttpContext ctx) => Task.Delay(-1, ctx.RequestAborted));
            // Locked because requests run on server threads; the test then expects exactly r1.
            app.MapDelete("restore/{id}", (string id) => { lock (finalized) finalized.Add(id); });
        });
        var root = standIns.VistaSoft();
        // The install and data paths point at the layout's Program and ProgramData folders.
        using var agent = new ServiceHarness(cloud, settings: new()
        {
            ["VistaSoft:InstallPath"] = root + "/Program", ["VistaSoft:DataPath"] = root + "/ProgramData"
        });
        Responder(root);
        var target = Directory.CreateDirectory(Path.Combine(root, "Restored")).FullName;
        await agent.Send(new StartRestoreRequest { TargetPath = target });
        // The target file exists although no chunk has come, so the download is under way when the
        // cancel is sent.
        await WaitFor(() => Task.FromResult(File.Exists(Path.Combine(target, "Backup", "backup_1.dbu"))));

        // What the restore screen sends once the user confirms "Cancel restore".
        await agent.Send(new CancelRestoreRequest());
        // Polls until no stage is left NotCompleted, meaning the cancel and every rollback stage
        // have run.
        var status = await WaitFor(() => agent.Send(new GetRestoreStatusRequest()), s => s.Stages.All(stage => stage.State != RestoreStageState.NotCompleted));
        // The download was cancelled, then rolled back: the target folder deleted, VistaSoft
        // started, the cloud's restore ended, uploads started again.
        Assert.Equal(RestoreStageState.Canceled, status.Stages[3].State);
        Assert.Equal([typeof(CleanupDownloadedFilesStage), typeof(StartVistaSoftStage), typeof(FinalizeRestoreStage), typeof(StartUploadStage)],
                     status.Stages.Skip(4).Select(s => s.StageType));
        Assert.False(status.HasError);
        Assert.False(Directory.Exists(target));
        Assert.DoesNotContain("CloudRestoreActive", await File.ReadAllTextAsync(Path.Combine(root, "Program", "DeploymentConfig.json")));
        Assert.Equal(["r1"], finalized);
        await agent.Send(new CompleteRestoreRequest());

        // Another restore (no files this time) fails in VistaSoft's database reconstruction.
        foreach (var responder in _responders)
            responder.Kill();
        Responder(root, "--fail");
        // The rollback deleted the target folder, so it is created again.
        Directory.CreateDirectory(target);
        await agent.Send(new StartRestoreRequest { TargetPath = target });
        // This time polling stops at the first status that has an error.
        status = await WaitFor(() => agent.Send(new GetRestoreStatusRequest()), s => s.HasError);
        var failed = status.Stages.Single(s => s.HasError);
        Assert.Equal(typeof(RestoreByVistaSoftStage), failed.StageType);
        // The failing stage keeps NotCompleted while carrying its error.
        Assert.Equal(RestoreStageState.NotCompleted, failed.State);
        Assert.Contains("The database could not be reconstructed.", failed.Error.GetMessage());
        // Stops the restore process left in its failed state before the harness is disposed.
        await agent.Get<RestoreProcess>().Stop();
    }

    /// <summary>
    /// An agent on a new VistaSoft layout with one patient, linked to a new user, whose data is in
    /// the cloud: the data folder and the user.
    /// </summary>
    private async Task<(ServiceHarness Agent, string Data, string User)> UploadedAgent()
    {
        // The layout is generated with a single patient.
        var root = standIns.VistaSoft("--patients", "1");
        var (agent, user) = await LinkedAgent(root);
        var data = Path.Combine(root, "Data");
        var files = SourceFiles(data);
        await WaitFor(async () => (await Cloud(user)) == (files.Count, files.Sum(f => f.Length)));
        return (agent, data, user);
    }

    /// <summary>
    /// The service started as its host starts it (the VistaSoft data read, then started), then
    /// linked by a new user.
    /// </summary>
    private async Task<(ServiceHarness Agent, string User)> LinkedAgent(string vistaSoft)
    {
        var agent = standIns.Service(vistaSoft);
        // Publishes the start notification before linking, the order the host follows; IndexUri
        // comes from SetupTests through the static import.
        await agent.Scopes.PublishAsync(new ServiceStartedNotification(IndexUri), CancellationToken.None);
        var user = standIns.NewUser();
        await Link(agent, user);
        return (agent, user);
    }

    /// <summary>
    /// The files of the data folder that the service backs up: patients' images, quality-control
    /// images and database backups.
    /// </summary>
    private static List<FileInfo> SourceFiles(string data) =>
        new DirectoryInfo(data).EnumerateFiles("*", SearchOption.AllDirectories)
                               .Where(f => f.Name != ".dbident" && !f.FullName.Contains("ImageManagement") && !f.FullName.Contains("Site"))
                               .ToList();

    /// <summary>
    /// The account's files and usedBytes as a tuple, so callers can compare both at once.
    /// </summary>
    private async Task<(int Files, long Bytes)> Cloud(string user)
    {
        var account = await standIns.CloudAccount(user);
        return ((int)account!["files"]!, (long)account["usedBytes"]!);
    }

    private void Responder(string vistaSoft, params string[] options)
    {
        // Runs responder.py with the layout's Program folder, followed by any options such as
        // --fail.
        var responder = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(Repository(), "stubs", "VistaSoft", "responder.py"), vistaSoft + "/Program" }.Concat(options))
            responder.ArgumentList.Add(arg);
        _responders.Add(Process.Start(responder)!);
    }

    /// <summary>
    /// Checks, then waits 100 ms; after 300 failed checks, about 30 seconds plus the checks' own
    /// time, the assertion fails with "timed out".
    /// </summary>
    private static async Task WaitFor(Func<Task<bool>> condition)
    {
        for (var i = 0; !await condition(); i++)
        {
            Assert.True(i < 300, "timed out");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Keeps the last value read, so the caller gets the one that met the condition.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<Task<T>> value, Func<T, bool> condition)
    {
        T result = default!;
        await WaitFor(async () => condition(result = await value()));
        return result;
    }

    /// <summary>
    /// Two levels up from this source file's folder, the repository root above tests/.
    /// </summary>
    private static string Repository([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", ".."));

    /// <summary>
    /// Kills each responder so that no script outlives the test.
    /// </summary>
    public void Dispose()
    {
        foreach (var responder in _responders)
            responder.Kill();
    }
}
