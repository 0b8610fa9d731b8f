/*
 * Version reply from the update service. The raw strings are parsed on demand and invalid values
 * give null instead of throwing, e.g. "1.2" parses but "latest" gives a null Version.
 */
using System.Text.Json.Serialization;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

public record OnlineVersionInfo(string ApplicationVersion, string DownloadLocation)
{
    public Version? Version
    {
        get
        {
            if (!System.Version.TryParse(ApplicationVersion, out var version))
            {
                return null;
            }
            return version;
        } 
    }

    public Uri? DownloadUri
    {
        get
        {
            // Only absolute URIs are accepted, so a relative path such as "/files/setup" yields
            // null.
            if (!Uri.TryCreate(DownloadLocation, UriKind.Absolute, out var uri))
            {
                return null;
            }
            return uri;
        }
    }
}
