using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Polly;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary>
///     A HTTP message handler for use with HTTP clients that have a standard resilient error handling based on
///     <a href="https://github.com/App-vNext/Polly">Polly</a> via
///     <see cref="ResilienceHttpClientBuilderExtensions.AddStandardResilienceHandler(IHttpClientBuilder)" />.
///     Catches <see cref="ExecutionRejectedException" />, i.e. resilience pipeline exceptions that happened after a series
///     of retries, and translates them to <see cref="HttpRequestException" /> due to
///     <see cref="HttpRequestError.ConnectionError" />.
/// </summary>
public sealed class TransformResilienceExceptionsDelegatingHandler : DelegatingHandler
{
    /// <summary>
    /// Leaves successful responses and other exceptions untouched.
    /// </summary>
    protected override async Task<HttpResponseMessage>
        SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response;
        }
        catch (ExecutionRejectedException e)
        {
            // Callers that handle connection failures thereby also cover a resilience pipeline
            // that gave up, for example after its retries ran out.
            throw new HttpRequestException(HttpRequestError.ConnectionError, e.Message, e);
        }
    }
}
