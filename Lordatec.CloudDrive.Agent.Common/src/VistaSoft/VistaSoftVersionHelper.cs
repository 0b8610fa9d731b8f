/*
 * Accepts a version equal to or newer than 4.0.11: 4.0.11 and 4.1 pass, while 4.0.10 fails.
 */
using System;

namespace Lordatec.CloudDrive.Agent.Common.VistaSoft;

public static class VistaSoftVersionHelper
{
	public const string MinSupportedVersion = "4.0.11";
	
	public static bool IsVersionSupported(Version version)
	{
		return new Version(MinSupportedVersion) <= version;
	}
}
