/*
 * Published before the host starts; a failing handler stops the application.
 */
namespace Lordatec.CloudDrive.Agent.Service.Lifecycle;

public sealed class ServiceStartingNotification : INotification;
