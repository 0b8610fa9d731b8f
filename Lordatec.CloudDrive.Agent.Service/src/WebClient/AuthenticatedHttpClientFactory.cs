/*
 * Creates named HttpClients whose handler chain depends on per-name options. The base handler from
 * IHttpMessageHandlerFactory is wrapped by the token handler when the client is authenticated,
 * then optionally by the outdated-agent check and the auth-failure handler. The
 * resilience-exception transformer is always added as the outermost handler. A request therefore
 * passes through the handlers from outermost to innermost, ending at the base handler.
 */
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

public sealed class AuthenticatedHttpClientFactory(
    TokenHolder tokenHolder, 
    IHttpMessageHandlerFactory httpMessageHandlerFactory,
    IOptionsMonitor<HttpClientFactoryOptions> hfcOptions,
    IOptionsMonitor<AuthenticatedHttpClientFactoryOptions> ahcfOptions,
    AuthenticationFailureHandler authFailureHandler,
    AgentOutdatedChecker agentOutdatedChecker)
    : IHttpClientFactory
{
    public HttpClient CreateClient(string name)
    {
        var handler = httpMessageHandlerFactory.CreateHandler(name);
        var ahcfOptionSet = ahcfOptions.Get(name);
        if (ahcfOptionSet.IsAuthenticated)
        {
            // Outdated-agent and auth-failure handling only apply to authenticated clients and are
            // ignored otherwise.
            handler = tokenHolder.CreateDelegatingHandler(handler);
            if (ahcfOptionSet.HandleAgentOutdated)
            {
                handler = agentOutdatedChecker.CreateDelegatingHandler(handler);
            }
            if (ahcfOptionSet.HandleAuthFailures)
            {
                handler = authFailureHandler.CreateDelegatingHandler(handler);
            }
        }
        // Added last, so it is outermost and sees exceptions from every inner handler.
        handler = new TransformResilienceExceptionsDelegatingHandler
        {
            InnerHandler = handler
        };

        var client = new HttpClient(handler);
        
        var defaultOptions = hfcOptions.Get(name);
        // Applies the same client configuration actions that the standard factory would run for
        // this name.
        for (var i = 0; i < defaultOptions.HttpClientActions.Count; i++)
        {
            defaultOptions.HttpClientActions[i](client);
        }
        return client;
    }
}

public sealed class AuthenticatedHttpClientFactoryOptions
{
    public bool IsAuthenticated { get; set; }
    
    public bool HandleAuthFailures { get; set; }
    public bool HandleAgentOutdated { get; set; }
}
