/*
 * Asks the provisioning service to record the local VistaSoft version and returns the version the
 * service reports back. The version is sent as a query parameter, and the plain-text reply body is
 * parsed with Version.TryParse.
 */
using System.Net;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.Framework;
using Microsoft.AspNetCore.WebUtilities;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary>
///     A client for where the VistaSoft Cloud Drive Agent Service is provisioned or deprovisioned for a given backup
///     contract.
/// </summary>
public sealed class UpdateProvisioningClient : IUpdateProvisionData
{
    private readonly HttpClient _httpClient;

    public UpdateProvisioningClient(HttpClient httpClient)
    {
        this._httpClient = httpClient;
    }


    public async Task<Version> UpdateVistaSoftVersion(Version localVistaSoftVersion, CancellationToken cancellationToken)
    {
        // For version 1.2.3 the relative URL becomes vistasoft-version?update=1.2.3.
        string url = QueryHelpers.AddQueryString("vistasoft-version", "update",
                                                 value: localVistaSoftVersion.ToString());
        HttpResponseMessage response = await _httpClient.PostAsync(url, content: null, cancellationToken);

        // A 400 whose body parses as a version counts as an answer and is returned. Any other 400
        // falls through to EnsureSuccessStatusCode, which throws.
        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            string details = await response.Content.ReadAsStringAsync(cancellationToken);

            if (Version.TryParse(details, out Version? version))
                return version;
        }

        response.EnsureSuccessStatusCode();

        string updatedVistaSoftVersionString = await response.Content.ReadAsStringAsync(cancellationToken);
        // A success body that isn't a version string fails this check.
        Check.State(Version.TryParse(updatedVistaSoftVersionString, out Version? updatedVistaSoftVersion),
                    "HTTP context doesn't contain a VistaSoft version");

        return updatedVistaSoftVersion;
    }
}
