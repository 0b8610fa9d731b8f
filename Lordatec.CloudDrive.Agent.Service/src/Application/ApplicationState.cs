/*
 * Names the states the application can be in: normal running or one of several faults and
 * warnings.
 */
namespace Lordatec.CloudDrive.Agent.Service.Application;

public enum ApplicationState
{
	Running,
	VistaSoftMissing,
	NotLinkedWithLordatecId,
	NoActiveSubscription,
	UploadFailure,
	RestoreFailure,
	VistaSoftDataMismatch,
	VistaSoftVersionMismatch,
	Outdated,
	LowStorageSpace,
	VistaSoftEncryptionDefect,
}
