/*
 * Runs the service's restore process against a FakeCloud and a VistaSoftLayout installation, with
 * a ServiceHarness wired to both. The first two tests start a restore with StartRestoreRequest.
 * They then poll the stored ActiveRestore, in a new scope each time, until the stage under test
 * holds an error, and assert what the stages recorded or what the cloud was asked. The third test
 * calls the IShutdownVistaSoft step directly.
 */
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.WebContracts.Restore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class RestoreProcessTests
{
    [Fact]
    public async Task StagesRunInOrderAndAFailingStageStopsTheRestoreWithItsError()
    {
        // The harness, the cloud and the layout are declared in that order, so they are disposed
        // in reverse: the harness first, then the cloud, then the layout's folder.
        using var vistaSoft = new VistaSoftLayout();
        // Set by the route handler on the server's thread and read once polling is over.
        var restoreStarted = false;
        await using var cloud = new FakeCloud(app =>
        {
            app.MapPost(RestoreRoutes.Restores, () =>
            {
                restoreStarted = true;
                return Results.Json(new RestoreInfo { Id = "restore-1", VistaSoftDataUid = Guid.NewGuid() });
            });
            app.MapGet("restore/{restoreId}/files", () => Results.NoContent());
        });
        using var service = new ServiceHarness(cloud, vistaSoft);
        // The config is captured now so the test can later show that no later stage rewrote it.
        var deploymentConfig = Path.Combine(vistaSoft.InstallPath, "DeploymentConfig.json");
        var configBefore = await File.ReadAllTextAsync(deploymentConfig);
        // VistaSoft can't hand over a target directory that isn't there.
        var missingTarget = Path.Combine(vistaSoft.Root, "missing");

        // Sending the request only starts the restore; its stages run afterwards.
        await service.Send(new StartRestoreRequest { TargetPath = missingTarget });

        ActiveRestore? restore = null;
        // Polls up to 100 times, 100 ms apart, until the third stage holds an error. On the first
        // pass restore is null, so the condition holds and the loop runs. The repository is
        // resolved in a new scope on each pass.
        for (var i = 0; i < 100 && restore?.Stages[2].Error == null; i++)
        {
            await Task.Delay(100);
            using var scope = service.Scopes.CreateScope();
            restore = await scope.ServiceProvider.GetRequiredService<IRepository<ActiveRestore>>().GetAsync(ActiveRestore.DefaultId);
        }
        // The restore process is stopped before the assertions and before the harness is disposed.
        await service.Get<RestoreProcess>().Stop();

        Assert.True(restoreStarted);
        Assert.IsType<StopUploadStage>(restore!.Stages[0]);
        Assert.IsType<PrepareRestoreStage>(restore.Stages[1]);
        // The first two stages completed. From the third stage on none completed, only the third
        // holds an error, and the restore is not finished.
        Assert.All(restore.Stages.Take(2), s => Assert.Equal(RestoreStageState.Completed, s.State));
        var failed = Assert.IsType<ShutDownVistaSoftStage>(restore.Stages[2]);
        Assert.Contains(missingTarget, Assert.IsType<InternalError>(failed.Error).Message);
        Assert.All(restore.Stages.Skip(2), s => Assert.Equal(RestoreStageState.NotCompleted, s.State));
        Assert.All(restore.Stages.Skip(3), s => Assert.Null(s.Error));
        Assert.False(restore.IsFinished);
        // The stages after the failing one never ran: VistaSoft was not asked to restore.
        Assert.Equal(configBefore, await File.ReadAllTextAsync(deploymentConfig));
    }

    [Fact]
    public async Task CancelAfterTheFileListFailedFinalizesTheRestoreInTheCloud()
    {
        using var vistaSoft = new VistaSoftLayout();
        var finalized = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        await using var cloud = new FakeCloud(app =>
        {
            app.MapPost(RestoreRoutes.Restores, () => Results.Json(new RestoreInfo { Id = "restore-1", VistaSoftDataUid = Guid.NewGuid() }));
            // A 400 from the file list route makes the second stage fail with an HttpError.
            app.MapGet("restore/{restoreId}/files", () => Results.BadRequest());
            app.MapDelete("restore/{restoreId}", (string restoreId) => finalized.TrySetResult(restoreId));
        });
        using var service = new ServiceHarness(cloud, vistaSoft);

        await service.Send(new StartRestoreRequest { TargetPath = vistaSoft.Root });
        ActiveRestore? restore = null;
        // Polls the same way as the first test, this time for the second stage's error.
        for (var i = 0; i < 100 && restore?.Stages[1].Error == null; i++)
        {
            await Task.Delay(100);
            using var scope = service.Scopes.CreateScope();
            restore = await scope.ServiceProvider.GetRequiredService<IRepository<ActiveRestore>>().GetAsync(ActiveRestore.DefaultId);
        }
        Assert.IsType<HttpError>(restore!.Stages[1].Error);
        // Cancelling must finalize the restore at the cloud, which is the DELETE on the restore's
        // id that completes finalized.
        await service.Send(new CancelRestoreRequest());

        Assert.Equal("restore-1", await finalized.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task ShutdownEndsWhenVistaSoftHasAlreadyReleasedTheTarget()
    {
        using var vistaSoft = new VistaSoftLayout();
        await using var cloud = new FakeCloud(_ => { });
        using var service = new ServiceHarness(cloud, vistaSoft);
        var target = Directory.CreateDirectory(Path.Combine(vistaSoft.Root, "Restored")).FullName;
        // VistaSoft has already shut down for this target (a restore resumed after the service
        // restarted): no further change of the deployment config follows.
        var deploymentConfig = Path.Combine(vistaSoft.InstallPath, "DeploymentConfig.json");
        // Adds a top-level "Configuration" object whose CloudRestoreActive names the target, and
        // keeps the Applications list.
        var config = System.Text.Json.Nodes.JsonNode.Parse(await File.ReadAllTextAsync(deploymentConfig))!.AsObject();
        config["Configuration"] = new System.Text.Json.Nodes.JsonObject { ["CloudRestoreActive"] = target };
        await File.WriteAllTextAsync(deploymentConfig, config.ToJsonString());

        // WaitAsync throws a TimeoutException if the shutdown does not end within 10 seconds; a
        // null result means no error.
        var error = await service.Get<IShutdownVistaSoft>().ShutDownAsync(target, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Null(error);
    }
}
