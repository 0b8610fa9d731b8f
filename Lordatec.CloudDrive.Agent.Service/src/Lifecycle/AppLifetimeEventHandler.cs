/*
 * Turns host lifetime events into published notifications. Starting is published in StartAsync,
 * started once the application has started, carrying the preferred server address, and stopping in
 * StopAsync. A failure while publishing starting or started stops the application, while failures
 * during stopping are ignored.
 */
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Lordatec.CloudDrive.Agent.Service.Lifecycle;

public sealed class AppLifetimeEventHandler : IHostedService
{
    private readonly IHostApplicationLifetime _hostApplicationLifetime;
    private readonly IServer _server;
    private readonly IServiceScopeFactory _scopes;

    public AppLifetimeEventHandler(
        IHostApplicationLifetime hostApplicationLifetime,
        IServer server,
        IServiceScopeFactory scopes)
    {
        _hostApplicationLifetime = hostApplicationLifetime;
        _server = server;
        _scopes = scopes;

        // Registered in the constructor so the callback is attached before the host signals
        // ApplicationStarted, when server addresses are available to GetUrl.
        _hostApplicationLifetime.ApplicationStarted.Register(HandleApplicationStarted);
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _scopes.PublishAsync(new ServiceStartingNotification(), cancellationToken);
        }
        catch (Exception)
        {
            _hostApplicationLifetime.StopApplication();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _scopes.PublishAsync(new ServiceStoppingNotification(), cancellationToken);
        }
        catch
        {
            // Ignored
        }
    }

    /// <summary>
    /// async void because the lifetime callback is a plain Action; the catch keeps exceptions from
    /// escaping it.
    /// </summary>
    private async void HandleApplicationStarted()
    {
        try
        {
            await _scopes.PublishAsync(new ServiceStartedNotification(GetUrl()));
        }
        catch
        {
            _hostApplicationLifetime.StopApplication();
        }
    }

    private string GetUrl()
    {
        var serverAddressesFeature = _server.Features.Get<IServerAddressesFeature>()?.Addresses;
        Check.State(serverAddressesFeature?.Count > 0, "Service have no addresses");

        // With one http and one https address the https one wins whatever their order; without any
        // https the first address is used.
        return serverAddressesFeature.FirstOrDefault(a => a.StartsWith("https")) ?? serverAddressesFeature.First();
    }
}
