/*
 * Matches, in the top directory only, names ending in .xtf when isXray is true or .vtf otherwise,
 * plus .imo, .ima, .im0, .im1, .im2 and the exact name dbident.ini.
 */
namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class DbswinImagesFileMatcher : FilePathMatcher
    {
        public DbswinImagesFileMatcher(bool isXray) : base(false, (isXray ? "*.xtf" : "*.vtf") + ";*.imo;*.ima;*.im0;*.im1;*.im2;dbident.ini") {}

        protected override bool FileMatchesSpecialRules(string subDirectory, string fileName)
        {
            return true;
        }
    }
}
