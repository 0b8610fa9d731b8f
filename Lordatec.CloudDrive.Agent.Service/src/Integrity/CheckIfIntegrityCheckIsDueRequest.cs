/*
 * Empty marker request that the poller schedules, asking whether an integrity check should start.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;


public sealed class CheckIfIntegrityCheckIsDueRequest : IRequest
{
}
