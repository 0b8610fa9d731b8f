/*
 * Builds the setup status for the tray from three sources: the stored link status under id "1" (or
 * a default when absent), local VistaSoft info and the configured LordatecId options. The checks
 * are ordered so that at most one error is reported: outdated agent, VistaSoft version mismatch,
 * missing data path, then a broken encryption file. The encryption hint is computed separately
 * from the error.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class GetSetupStatusHandler : IRequestHandler<GetSetupStatusRequest, GetSetupStatusResponse>
{
    private const string RequiredVistaSoftForLordatecIdMinVersion = "4.0.11";
    private const string LinkStatusId = "1";

    private readonly IRepository<LinkStatus> _status;
    private readonly IOptions<LordatecIdOptions> _options;
    private readonly IProvideVistaSoftInfo _vistaSoftInfo;

    public GetSetupStatusHandler(
        IRepository<LinkStatus> status,
        IProvideVistaSoftInfo vistaSoftInfo,
        IOptions<LordatecIdOptions> options)
    {
        _status = status;
        _options = options;
        _vistaSoftInfo = vistaSoftInfo;
    }

    /// <summary>
    /// This is called ca. every 30 seconds by the tray. HINT: DO NOT produce an error/escalation log here.
    /// </summary>
    public async Task<GetSetupStatusResponse> Handle(
        GetSetupStatusRequest request,
        CancellationToken cancellationToken)
    {
        // A missing record yields a default LinkStatus, so an unlinked install still gets a full
        // response.
        var status = await _status.GetAsync(LinkStatusId) ?? new LinkStatus();
        // When linked, error texts name the linked VistaSoft version; otherwise they name the
        // minimum version constant.
        var vistaSoftVersionText = status.IsLinked
            ? status.VistaSoftVersion.ToString()
            : $"{RequiredVistaSoftForLordatecIdMinVersion}";
        var vistaSoft = _vistaSoftInfo.GetVistaSoftInfo();
        SetupError? error = null;
        if (status.Outdated)
        {
            error = SetupError.AgentOutdated(status.RequiredAgentVersion, status.RequiredAgentDownloadUri);
        }

        // Each later check runs only while error is still null, so the first failure found is the
        // one returned.
        if (error == null && !status.VistaSoftVersionMatch(vistaSoft.LocalVersion))
        {
            error = SetupError.VistaSoftTooOld(vistaSoftVersionText);
        }

        if (error == null && vistaSoft.BaseDataPath == null)
        {
            error = SetupError.DataNotFound(vistaSoftVersionText);
        }

        if (error == null && vistaSoft.EncryptionFileMissingOrCorrupt)
        {
            error = SetupError.BadVistaSoftEncryption;
        }

        // The account URL is Url followed directly by AccountParams, with no separator added.
        return new GetSetupStatusResponse(
            status.IsLinked,
            status.Email,
            _options.Value.Url + _options.Value.AccountParams,
            vistaSoft.BaseDataPath,
            vistaSoft.VistaSoftDirectories,
            status.VistaSoftDataUidMatch(vistaSoft.LocalDataUid),
            status.HasCloudData,
            error,
            vistaSoft.EncryptionActive ? SetupHint.None : SetupHint.ShouldEncryptVistaSoft);
    }
}
