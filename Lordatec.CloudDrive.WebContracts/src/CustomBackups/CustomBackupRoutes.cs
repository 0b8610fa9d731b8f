/*
 * Relative route strings for the custom backup endpoints. The constants hold templates with a
 * {uid} placeholder, and each Get method fills that placeholder with a backup Guid. Sync, restore,
 * initialize, corrupted and reset each have their own sub-route under the backup's own path.
 * Templates and helpers must stay in step, since the helpers only swap the placeholder text.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public static class CustomBackupRoutes
{
    public const string CustomBackupRoute = "custom-backup";
    /// <summary>
    /// The prepare-check route has no {uid} segment, so it needs no helper.
    /// </summary>
    public const string CustomBackupPrepareCheckRoute = "custom-backup/prepare-check";
    public const string CustomBackupRouteTemplate = "custom-backup/{uid}";
    public const string CustomBackupSyncPrepareRouteTemplate = "custom-backup/{uid}/sync/prepare";
    public const string CustomBackupSyncStartRouteTemplate = "custom-backup/{uid}/sync/start";
    public const string CustomBackupSyncFinalizeRouteTemplate = "custom-backup/{uid}/sync/finalize";
    public const string CustomBackupRestoreStatsRouteTemplate = "custom-backup/{uid}/restore/stats";
    public const string CustomBackupRestoreStartRouteTemplate = "custom-backup/{uid}/restore/start";
    public const string CustomBackupInitializeRouteTemplate = "custom-backup/{uid}/initialize";
    public const string CustomBackupCorruptedRouteTemplate = "custom-backup/{uid}/corrupted";
    public const string CustomBackupResetRouteTemplate = "custom-backup/{uid}/reset";

    /// <summary>
    /// ToString("N") writes the Guid as 32 hex digits with no hyphens or braces, so
    /// 0f8fad5b-d9cb-469f-a165-70867728950e gives custom-backup/0f8fad5bd9cb469fa16570867728950e.
    /// Every template here holds exactly one {uid}.
    /// </summary>
    public static string GetCustomBackupRoute(Guid backupUid)
        => CustomBackupRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupSyncPrepareRoute(Guid backupUid)
        => CustomBackupSyncPrepareRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupSyncStartRoute(Guid backupUid)
        => CustomBackupSyncStartRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupSyncFinalizeRoute(Guid backupUid)
        => CustomBackupSyncFinalizeRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupRestoreStatsRoute(Guid backupUid)
        => CustomBackupRestoreStatsRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupRestoreStartRoute(Guid backupUid)
        => CustomBackupRestoreStartRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    /// <summary>
    /// The reset, initialize and corrupted helpers follow the same single-placeholder pattern.
    /// </summary>
    public static string GetCustomBackupResetRoute(Guid backupUid)
        => CustomBackupResetRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupInitializeRoute(Guid backupUid)
        => CustomBackupInitializeRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

    public static string GetCustomBackupCorruptedRoute(Guid backupUid)
        => CustomBackupCorruptedRouteTemplate.Replace("{uid}", backupUid.ToString("N"));

}
