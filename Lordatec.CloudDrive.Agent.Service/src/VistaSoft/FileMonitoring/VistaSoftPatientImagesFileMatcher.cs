/*
 * Matches files exactly one directory deep, in a folder whose name parses as a GUID, so top-level
 * and deeper files fail. The file must be Patient.json, or Study_ followed by a GUID, or have a
 * GUID base name. A GUID name may carry an extra .deleted, such as {guid}.jpg.deleted.
 */
using System;
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class VistaSoftPatientImagesFileMatcher : FilePathMatcher
    {
        public VistaSoftPatientImagesFileMatcher() : base(true, "*.dcm;*.jpg;*.json;*.deleted;*.ply") {}

        protected override bool FileMatchesSpecialRules(string subDirectory, string fileName)
        {
            if (!Guid.TryParse(subDirectory, out _))
                return false;

            if (fileName.Equals("Patient.json", StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (TryGetSuffix(fileName, "Study_", out var suffix) && Guid.TryParse(suffix, out _))
                return true;

            if (Path.GetExtension(fileName) == ".deleted")
                fileName = Path.GetFileNameWithoutExtension(fileName);

            return Guid.TryParse(Path.GetFileNameWithoutExtension(fileName), out _);
        }
    }
}
