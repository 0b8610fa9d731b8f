/*
 * Stats route builder; GetStats(true) gives stats?refresh=True, because a bool formats with a
 * capital letter.
 */
namespace Lordatec.CloudDrive.WebContracts.Stats;

public static class StatsRoutes
{
	public const string Stats = "stats";
	public const string Refresh = "refresh";

	public static string GetStats(bool refresh)
		=> $"{Stats}?{Refresh}={refresh}";
}
