/*
 * Downloads an installer with the injected HttpClient from a URI given per call, and returns the
 * response body as a stream for the caller.
 */
namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    public sealed class DownloadInstallerClient : IDownloadInstallerClient
    {
        private HttpClient _client;

        public DownloadInstallerClient(HttpClient client)
        {
            _client = client;
        }

        public async Task<Stream> Download(Uri downloadUri)
        {
            // Send the request
            var response = await _client.GetAsync(downloadUri);
            // A non-success status throws HttpRequestException.
            response.EnsureSuccessStatusCode();
            // Fetch the data
            var stream = await response.Content.ReadAsStreamAsync();
            return stream;
        }
    }
}
