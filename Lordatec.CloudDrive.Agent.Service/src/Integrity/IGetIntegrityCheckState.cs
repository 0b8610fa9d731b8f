/*
 * Abstracts asynchronously reading a brief summary of the integrity check state.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public interface IGetIntegrityCheckState
{
	Task<IntegrityCheckStateBrief> GetIntegrityCheckStateAsync(CancellationToken cancellationToken);
}
