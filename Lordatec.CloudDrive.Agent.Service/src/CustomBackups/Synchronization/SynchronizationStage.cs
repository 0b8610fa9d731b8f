/*
 * Names the stages of a synchronization run, plus a canceled stage.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public enum SynchronizationStage
{
	Starting,
	Preparing,
	Synchronizing,
	Cleanup,
	Canceled,
}
