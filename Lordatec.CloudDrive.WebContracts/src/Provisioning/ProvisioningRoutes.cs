/*
 * Route names for provisioning and for the account endpoints: provisioning and deprovisioning an
 * agent, account deletion, messages, state and version updates.
 */
namespace Lordatec.CloudDrive.WebContracts.Provisioning;

public static class ProvisioningRoutes
{
	public const string ProvisionAgentRoute = "provision-agent";
	public const string DeprovisionAgentRoute = "deprovision-agent";
	public const string AccountPrepareDeleteRoute = "account/prepare-delete";
	public const string AccountDeleteRoute = "account/delete";
	/// <summary>
	/// Query parameter name that carries the deletion Guid to the delete route.
	/// </summary>
	public const string DeletionUid = "deletion_uid";
	public const string NotifyAgentMessageRoute = "account/agent-messages";
	public const string AccountStateRoute = "account/state";
	public const string UpdateVersionRoute = "vistasoft-version";
	public const string UpdateVersionParam = "update";
	/// <summary>
	/// Same strings as CustomBackupRoutes, so GetCustomBackupRoute here returns the same text as
	/// the helper there.
	/// </summary>
	public const string CustomBackupRoute = "custom-backup";
	public const string CustomBackupRouteTemplate = "custom-backup/{uid}";

	/// <summary>
	/// Produces account/delete?deletion_uid= followed by the Guid as 32 hex digits without hyphens.
	/// </summary>
	public static string GetAccountDeleteRoute(Guid deletionUid)
		=> $"{AccountDeleteRoute}?{DeletionUid}={deletionUid:N}";

	public static string GetCustomBackupRoute(Guid uid)
		=> CustomBackupRouteTemplate.Replace("{uid}", uid.ToString("N"));
}
