/*
 * Normalizes a path by turning both slash kinds into '>' and lowercasing, so "A/b\C" becomes
 * "a>b>c".
 */
using System;

namespace Lordatec.CloudDrive.Common
{
    public static class PathName
    {
        public static string Normalize(string pathName)
        {
            return pathName.Replace('/', '>').Replace('\\', '>').ToLower();
        }
    }
}
