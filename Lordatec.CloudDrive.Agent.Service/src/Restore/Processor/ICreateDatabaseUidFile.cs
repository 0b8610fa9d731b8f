/*
 * Abstracts writing a data UID file into a directory; returns an IOError or null.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor;

public interface ICreateDatabaseUidFile
{
	IOError? CreateVistaSoftDataUidFile(string targetDirectory, Guid databaseUid);
}
