using System.Net;
using System.Net.Sockets;
using System.Text;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.WebClient;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class ProvisioningTests : IDisposable
{
    private readonly HttpListener _cloud = new();
    private readonly Uri _cloudUri;
    private readonly Agent _agent;

    public ProvisioningTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _cloudUri = new Uri($"http://127.0.0.1:{port}/");
        _cloud.Prefixes.Add(_cloudUri.ToString());
        _cloud.Start();

        _agent = new Agent(services => services
            .AddSingleton<IProvideVistaSoftInfo, InstalledVistaSoft>()
            .AddScoped<IProvisioningApi>(_ => new ProvisioningClient(new HttpClient { BaseAddress = _cloudUri })));
    }

    [Fact]
    public async Task ForbiddenForAMissingSubscriptionGivesTheSubscriptionIssue()
    {
        var request = AnswerNextRequest(HttpStatusCode.Forbidden, """{"kind":0}""");
        await LogInAndCreateKey();

        var response = await _agent.Sender.Send(new ProvisionAgentRequest { IndexUri = "https://127.0.0.1:7097/" });

        Assert.Equal("/provision-agent", (await request).Url!.AbsolutePath);
        Assert.True(response.WasSuccess);
        Assert.Equal(AgentSubscriptionStatus.None, response.SubscriptionStatus);
        LinkStatus? linkStatus = null;
        await _agent.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(async repository => linkStatus = await repository.GetAsync(LinkStatus.DefaultId));
        Assert.True(linkStatus!.IsLoggedIn);
        Assert.False(linkStatus.Provisioned);
        Assert.Equal(AgentSubscriptionStatus.None, linkStatus.SubscriptionStatus);
    }

    private async Task LogInAndCreateKey()
    {
        await _agent.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(repository =>
        {
            var linkStatus = new LinkStatus();
            linkStatus.Login("user@example.org", "access", "identity", "refresh");
            return repository.UpsertAsync(linkStatus);
        });
        var password = new System.Security.SecureString();
        "correct horse battery".ToList().ForEach(password.AppendChar);
        await _agent.Sender.Send(new CreateKeyRequest { Password = password });
    }

    private async Task<HttpListenerRequest> AnswerNextRequest(HttpStatusCode status, string json)
    {
        var context = await _cloud.GetContextAsync();
        context.Response.StatusCode = (int)status;
        context.Response.ContentType = "application/json";
        var body = Encoding.UTF8.GetBytes(json);
        await context.Response.OutputStream.WriteAsync(body);
        context.Response.Close();
        return context.Request;
    }

    public void Dispose()
    {
        _agent.Dispose();
        _cloud.Close();
    }

    private sealed class InstalledVistaSoft : IProvideVistaSoftInfo
    {
        public VistaSoftInfo GetVistaSoftInfo()
            => new("/srv/vistasoft", [], [], Guid.Parse("2f7c1a52-7c1e-4d59-9a53-0d3b8f1e6a10"), new Version(4, 2), true, false);
    }
}
