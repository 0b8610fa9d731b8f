/*
 * Route strings for integrity checks. The helpers put the check id into the {checkId} placeholder
 * exactly as given.
 */
namespace Lordatec.CloudDrive.WebContracts.Integrity;

public static class IntegrityRoutes
{
	public const string Base = "integrity";
	public const string IntegrityCheckStateRoute = "integrity/state";
	public const string CheckFilesTemplate = "integrity/{checkId}/check-files";
	public const string FinalizeTemplate = "integrity/{checkId}/finalize";

	public static string CheckFiles(string checkId)
		=> CheckFilesTemplate.Replace("{checkId}", checkId);

	/// <summary>
	/// Finalize("abc", 3) yields integrity/abc/finalize?findings=3.
	/// </summary>
	public static string Finalize(string checkId, int findings)
		=> $"{FinalizeTemplate.Replace("{checkId}", checkId)}?findings={findings}";
}
