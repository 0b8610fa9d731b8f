/*
 * Published on shutdown; the manager stops the integrity check and cancels its polling.
 */
namespace Lordatec.CloudDrive.Agent.Service.Lifecycle;

public sealed class ServiceStoppingNotification : INotification;
