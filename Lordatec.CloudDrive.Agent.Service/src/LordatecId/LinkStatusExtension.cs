/*
 * Null-tolerant CanUpload: a missing LinkStatus never allows upload. Otherwise the current local
 * VistaSoft info is fetched and handed to LinkStatus.CanUpload.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public static class LinkStatusExtension
    {
        public static bool CanUpload(this LinkStatus? linkStatus, IProvideVistaSoftInfo vistaSoftInfo)
        {
            if (linkStatus == null)
            {
                return false;
            }

            VistaSoftInfo info = vistaSoftInfo.GetVistaSoftInfo();

            return linkStatus.CanUpload(info.LocalDataUid, info.LocalVersion, info.EncryptionFileMissingOrCorrupt);
        }
    }
}
