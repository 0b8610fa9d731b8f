/*
 * Abstracts reporting the local version; the returned Version may be null.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public interface IUpdateProvisionData
{
	Task<Version?> UpdateVistaSoftVersion(Version localVistaSoftVersion, CancellationToken cancellationToken);
}
