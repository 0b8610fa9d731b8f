/*
 * Lists the path names sent for checking under one integrity check.
 */
namespace Lordatec.CloudDrive.WebContracts.Integrity;

public sealed class CheckFilesBody
{
	public required string[] PathNames { get; init; }
}
