/*
 * File("x") builds the route file/x from the Files base.
 */
namespace Lordatec.CloudDrive.WebContracts.Upload;

public static class FileRoutes
{
	public const string Files = "file";

	public static string File(string id)
		=> $"{Files}/{id}";
}
