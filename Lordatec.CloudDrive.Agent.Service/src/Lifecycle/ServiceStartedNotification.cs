/*
 * Carries the service's listening URL, preferring https, once the host has started.
 */
namespace Lordatec.CloudDrive.Agent.Service.Lifecycle;

public sealed class ServiceStartedNotification : INotification
{
    public ServiceStartedNotification(string url)
    {
        Url = url;
    }

    public string Url { get; }
}
