/*
 * Abstracts asking a remote service for its online version information.
 */
namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

public interface IVersionApiClient
{
	Task<OnlineVersionInfo> CheckVersion();
}
