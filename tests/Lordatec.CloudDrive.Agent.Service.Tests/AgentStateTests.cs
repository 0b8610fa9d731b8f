/*
 * Runs the service in a harness against a fake cloud whose first agent-message post is refused. It
 * publishes the lifecycle notifications the host would, then reads the tray's shared memory
 * section to check the state and URL published there. Linking moves the published state from
 * NotLinkedWithLordatecId to Running. The test then forces a resend of queued messages to show
 * that a message refused once still reaches the cloud.
 */
using System.Runtime.InteropServices;
using Lordatec.CloudDrive.Agent.Common.Ipc;
using Lordatec.CloudDrive.Agent.Service.Application;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.CloudDrive.WebContracts.Provisioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The service writes the tray's shared memory section under its one name: this runs alone.
/// </summary>
[CollectionDefinition(nameof(AgentStateTests), DisableParallelization = true)]
[Collection(nameof(AgentStateTests))]
public sealed class AgentStateTests
{
    /// <summary>
    /// Each state change goes to the cloud as an agent message, kept and sent again after a failed
    /// send, and to the tray with the UI's URL.
    /// </summary>
    [Fact]
    public async Task StateChangeGoesToTheCloudAfterAFailedSendAndToTheTray()
    {
        const string url = "https://127.0.0.1:7097";
        var sends = 0;
        var messages = new List<AgentMessage>();
        await using var cloud = new FakeCloud(app =>
        {
            // The first send fails.
            app.MapPost(ProvisioningRoutes.NotifyAgentMessageRoute, (AgentMessagesBody body) =>
            {
                // Posts may be handled concurrently, so the count is taken atomically; only the
                // call that brings it to 1 is refused.
                if (Interlocked.Increment(ref sends) == 1)
                    return Results.BadRequest();
                lock (messages)
                    messages.AddRange(body.Messages);
                return Results.Ok();
            });
            // Answers the custom backup route with an empty list so calls to it succeed with no
            // backups.
            app.MapGet(CustomBackupRoutes.CustomBackupRoute, () => Results.Json(Array.Empty<object>()));
        });
        using var vistaSoft = new VistaSoftLayout();
        using var service = new ServiceHarness(null, vistaSoft, new()
        {
            ["WebClient:ProvisionUrl"] = cloud.Uri.ToString(), ["WebClient:BackupUrl"] = cloud.Uri.ToString(),
            ["AutoUpdate:VersionApiUrl"] = cloud.Uri.ToString(),
        });
        service.Get<VistaSoft.VistaSoftSourceFileProvider>().Initialize();

        await service.Scopes.PublishAsync(new ServiceStartingNotification());
        await service.Scopes.PublishAsync(new ServiceStartedNotification(url));
        // Before linking, the tray must already see NotLinkedWithLordatecId together with the URL
        // passed to ServiceStartedNotification.
        Assert.Equal((AgentData.State.NotLinkedWithLordatecId, url), await ReadAsTray(AgentData.State.NotLinkedWithLordatecId));

        await IntegrityCheckJobTests.LinkAsync(service);
        await service.Send(new ApplicationStatePublisher.Request());

        Assert.Equal((AgentData.State.Running, url), await ReadAsTray(AgentData.State.Running));
        // Waits up to 100 × 100 ms (10 s) for the first, refused send; the loop stops as soon as
        // the count is nonzero.
        for (var i = 0; i < 100 && Volatile.Read(ref sends) == 0; i++)
            await Task.Delay(100);
        await service.Send(new ApplicationStateCloudPublisher.SendMessagesRequest());
        // The first post added nothing, so exactly one recorded message means the
        // ConnectedAndRunning change arrived on a later send.
        Assert.Equal("AgentStateChange.ConnectedAndRunning", Assert.Single(messages).Content);
        // Published as the host does on shutdown, before the harness is disposed.
        await service.Scopes.PublishAsync(new ServiceStoppingNotification());
    }

    /// <summary>
    /// The agent data as 012's NotifyIconViewModel reads it, once it shows the expected state.
    /// </summary>
    private static async Task<(AgentData.State, string)> ReadAsTray(AgentData.State expected)
    {
        // Starts as Uninitialized so the loop runs at least once.
        AgentData data = AgentData.Uninitialized;
        // Polls up to 100 × 50 ms (about 5 s), reopening the section each time; if the expected
        // state never shows, the last read is returned so the assertion reports what was actually
        // there.
        for (var i = 0; i < 100 && data.ServiceState != expected; i++)
        {
            await Task.Delay(50);
            using var memory = SharedMemory.OpenExistingWithRetry("AgentIpc");
            using var handle = memory.Lock();
            var buffer = new byte[4096];
            Marshal.Copy(handle.IntPtr, buffer, 0, 4096);
            data = AgentData.Read(buffer);
        }
        return (data.ServiceState, data.Url);
    }
}
