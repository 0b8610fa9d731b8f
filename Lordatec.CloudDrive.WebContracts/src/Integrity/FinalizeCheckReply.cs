/*
 * Integrity check result: upload info for each file, keyed by a string, plus a flag saying whether
 * the check is complete.
 */
using Lordatec.CloudDrive.WebContracts.Upload;

namespace Lordatec.CloudDrive.WebContracts.Integrity;

public sealed class FinalizeCheckReply
{
	public required Dictionary<string, FileUploadInfo> Files { get; init; }
	public required bool IsComplete { get; init; }
}
