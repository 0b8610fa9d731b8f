/*
 * Pairs an outdated flag with the fetched version information.
 */
namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

public sealed record UpdateCheckResult(bool IsOutdated, OnlineVersionInfo VersionInfo);
