/*
 * Asks the update service for the version information of the configured application. The request
 * path is relative, so the HttpClient needs a base address. The reply is read as JSON.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using Lordatec.Framework;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

[SuppressMessage("ReSharper", "StringLiteralTypo")]
public sealed class VersionApiClient : IVersionApiClient
{
    public VersionApiClient(HttpClient client, IOptions<AutoUpdateOptions> options)
    {
        _client = client;
        _options = options;
    }

    private HttpClient _client;
    private IOptions<AutoUpdateOptions> _options;

    public async Task<OnlineVersionInfo?> CheckVersion()
    {
        var response = await _client.GetAsync("api/CheckVersion?appId=" + _options.Value.Application);

        // A non-success status throws HttpRequestException before any body is read.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<OnlineVersionInfo>();
        // A null deserialization result is passed to the state check rather than returned
        // silently.
        Check.State(result != (object?)null, nameof(result) + " != null");

        return result;
    }
}
