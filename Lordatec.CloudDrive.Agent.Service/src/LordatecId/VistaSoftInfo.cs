/*
 * Snapshot of the local VistaSoft data; CanUpload reads its data uid, version and encryption file
 * flag.
 */
using Lordatec.CloudDrive.Agent.Service.Upload;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public record VistaSoftInfo(string BaseDataPath, List<string> VistaSoftDirectories, List<PathError> InvalidPaths, Guid? LocalDataUid,
                                Version? LocalVersion, bool EncryptionActive, bool EncryptionFileMissingOrCorrupt);
}
