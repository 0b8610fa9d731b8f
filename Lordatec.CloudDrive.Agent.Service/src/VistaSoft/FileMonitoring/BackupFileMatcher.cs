/*
 * Accepts only top-level *.dbu files whose name without extension is "backup_" (any case) followed
 * by text that int.TryParse accepts, such as backup_12.dbu.
 */
namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class BackupFileMatcher : FilePathMatcher
    {
        public BackupFileMatcher() : base(false, "*.dbu") {}

        protected override bool FileMatchesSpecialRules(string subDirectory, string fileName)
        {
            return TryGetSuffix(fileName, "backup_", out var suffix) && int.TryParse(suffix, out var _);
        }
    }
}
