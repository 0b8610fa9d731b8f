using Lordatec.CloudDrive.Agent.Service.Dashboard;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.CloudDrive.WebContracts.Integrity;
using Lordatec.CloudDrive.WebContracts.Upload;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class IntegrityCheckJobTests
{
    /// <summary>
    /// A check started by the scheduler's poll (the cloud says one is due) or from the dashboard
    /// finds the file whose copy in the cloud was changed, reports it on finalizing, and the
    /// dashboard shows the finding.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task FileChangedInTheCloudIsAFindingShownInTheDashboard(bool due)
    {
        using var vistaSoft = new VistaSoftLayout();
        var patient = Directory.CreateDirectory(Path.Combine(vistaSoft.ImagesPath, Guid.NewGuid().ToString()));
        await File.WriteAllBytesAsync(Path.Combine(patient.FullName, Guid.NewGuid() + ".dcm"), [1, 2, 3]);
        var finalized = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        await using var cloud = new FakeCloud(app =>
        {
            app.MapGet(IntegrityRoutes.IntegrityCheckStateRoute, () => Results.Json(finalized.Task.IsCompleted
                ? new IntegrityCheckState { LastFinished = DateTime.Now, LastFindingsCount = finalized.Task.Result }
                : new IntegrityCheckState { CheckIsDue = due }));
            // The cloud's copy of every file has another hash than the local file.
            app.MapPost(IntegrityRoutes.CheckFilesTemplate, (CheckFilesBody body) => Results.Json(body.PathNames.ToDictionary(p => p,
                _ => new FileUploadInfo { UploadId = "u", SourceFileHash = "changed in the cloud", PayloadSize = 3, ChunkSize = 1024, Chunks = [0] })));
            app.MapPost(IntegrityRoutes.FinalizeTemplate, (int findings) =>
            {
                finalized.TrySetResult(findings);
                return Results.Json(new FinalizeCheckReply { Files = [], IsComplete = true });
            });
            app.MapPost(CustomBackupRoutes.CustomBackupPrepareCheckRoute, () => Results.Json(Array.Empty<object>()));
            app.MapGet(CustomBackupRoutes.CustomBackupRoute, () => Results.Json(Array.Empty<object>()));
        });
        using var service = new ServiceHarness(cloud, vistaSoft);
        service.Get<VistaSoft.VistaSoftSourceFileProvider>().Initialize();
        await LinkAsync(service);
        service.Get<UploadLoopPause>().Resume(CancellationToken.None);

        await service.Send(due ? new CheckIfIntegrityCheckIsDueRequest() : new StartIntegrityCheckRequest());

        Assert.Equal(1, await finalized.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        await service.Get<IntegrityCheckProcess>().Stop();
        // The screen's observer hands it the check's end.
        var dashboard = service.Services.CreateScope().ServiceProvider.GetRequiredService<DashboardScreen>();
        await dashboard.On(new IntegrityCheckStateChangedNotification { StateChange = IntegrityCheckStateChange.Finished });
        Assert.Contains("shows 1 difference(s)", dashboard.GetLastIntegrityCheckInfo());
    }

    /// <summary>
    /// A link status as provisioning leaves it, for the VistaSoft data the service reads.
    /// </summary>
    internal static Task LinkAsync(ServiceHarness service) =>
        service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(repository =>
        {
            var vistaSoft = service.Get<IProvideVistaSoftInfo>().GetVistaSoftInfo();
            var linkStatus = new LinkStatus();
            linkStatus.Login("dentist@example.com", "access", "identity", "refresh");
            linkStatus.Link(vistaSoft.LocalDataUid!.Value, vistaSoft.LocalVersion!);
            return repository.UpsertAsync(linkStatus);
        });
}
