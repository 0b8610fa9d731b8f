/*
 * Abstracts fetching an installer from a given URI as a stream.
 */
namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

public interface IDownloadInstallerClient
{
	Task<Stream> Download(Uri downloadUri);
}
