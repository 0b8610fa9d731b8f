using System.Net.Http.Headers;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.WebContracts.Provisioning;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary> HTTP client for deleting all agent data (cloud-side). </summary>
public sealed class DeleteAllDataClient(HttpClient httpClient) : DeleteAllDataHandler.IDeleteAllAgentData
{
    public async Task DeleteAgentDataAsync(Guid deletionUid, string accessToken, CancellationToken ct)
    {
        // The access token is attached per request rather than to the shared HttpClient, so other
        // callers never send it.
        var route = ProvisioningRoutes.GetAccountDeleteRoute(deletionUid);
        using var request = new HttpRequestMessage(HttpMethod.Delete, route);

        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await httpClient.SendAsync(request, ct);

        // After a redirect, RequestUri holds the final address, so the retry goes there directly.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && request.Headers.Authorization is null)
        {
            // The Authorization header is stripped when a redirect is followed.
            // Retry with a fresh DELETE and the token set again.
            using var retry = new HttpRequestMessage(HttpMethod.Delete, request.RequestUri);
            retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var retryResponse = await httpClient.SendAsync(retry, ct);

            // A failed retry throws here, and the first response is not checked again.
            retryResponse.EnsureSuccessStatusCode();

            return;
        }

        response.EnsureSuccessStatusCode();
    }
}
