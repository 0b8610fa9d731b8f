/*
 * Names the events an integrity check reports: started, finished, cancelled.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public enum IntegrityCheckStateChange
{
	Started,
	Finished,
	Cancelled,
}
