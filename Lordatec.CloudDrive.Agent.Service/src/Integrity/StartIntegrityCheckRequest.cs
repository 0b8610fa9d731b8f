/*
 * Empty request for a manual start, which the manager guards with preconditions.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class StartIntegrityCheckRequest : IRequest;
