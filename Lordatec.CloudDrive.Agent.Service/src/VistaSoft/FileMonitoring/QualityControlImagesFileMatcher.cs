/*
 * Matches .dcm, .jpg and .deleted files whose base name parses as a GUID, judging a .deleted file
 * by the name before that extension, as in {guid}.dcm.deleted. With subdirectories included, the
 * relative subdirectory must also parse as a GUID, which rejects top-level files.
 */
using System;
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class QualityControlImagesFileMatcher : FilePathMatcher
    {
        public QualityControlImagesFileMatcher(bool includeSubdirectories) : base(includeSubdirectories, "*.dcm;*.jpg;*.deleted") {}

        protected override bool FileMatchesSpecialRules(string subDirectory, string fileName)
        {
            if (Path.GetExtension(fileName) == ".deleted")
                fileName = Path.GetFileNameWithoutExtension(fileName);

            return (!IncludeSubdirectories || Guid.TryParse(subDirectory,                       out _)) &&
                   Guid.TryParse(Path.GetFileNameWithoutExtension(fileName), out _);
        }
    }
}
