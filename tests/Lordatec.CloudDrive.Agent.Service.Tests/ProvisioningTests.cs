using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.Provisioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class ProvisioningTests
{
    [Fact]
    public async Task ForbiddenForAMissingSubscriptionGivesTheSubscriptionIssue()
    {
        ProvisionAgentBody? provisioned = null;
        await using var cloud = new FakeCloud(app => app.MapPost(ProvisioningRoutes.ProvisionAgentRoute, (ProvisionAgentBody body) =>
        {
            provisioned = body;
            return Results.Json(SubscriptionError.SubscriptionInfoMissing(), statusCode: StatusCodes.Status403Forbidden);
        }));
        using var service = new ServiceHarness(cloud, configure: services => services.AddSingleton<IProvideVistaSoftInfo, InstalledVistaSoft>());
        await service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(repository =>
        {
            var linkStatus = new LinkStatus();
            linkStatus.Login("user@example.org", "access", "identity", "refresh");
            return repository.UpsertAsync(linkStatus);
        });
        await service.CreateKey();

        var response = await service.Send(new ProvisionAgentRequest { IndexUri = "https://127.0.0.1:7097/" });

        Assert.Equal(InstalledVistaSoft.DataUid, provisioned!.LocalVistaSoftDataUid);
        Assert.True(response.WasSuccess);
        Assert.Equal(AgentSubscriptionStatus.None, response.SubscriptionStatus);
        LinkStatus? stored = null;
        await service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(async repository => stored = await repository.GetAsync(LinkStatus.DefaultId));
        Assert.True(stored!.IsLoggedIn);
        Assert.False(stored.Provisioned);
        Assert.Equal(AgentSubscriptionStatus.None, stored.SubscriptionStatus);
    }

    private sealed class InstalledVistaSoft : IProvideVistaSoftInfo
    {
        public static readonly Guid DataUid = Guid.NewGuid();

        public VistaSoftInfo GetVistaSoftInfo() => new("/srv/vistasoft", [], [], DataUid, new Version(4, 2), true, false);
    }
}
