/*
 * Talks to the custom-backup web API over one injected HttpClient and maps each JSON reply into
 * the agent's CustomBackupInfo model. Most methods build a per-backup route from
 * CustomBackupRoutes, send a JSON body or an empty POST, require a success status, then read a
 * CustomBackupReply and pass it through ConvertToInfo. Methods that hand out storage access return
 * a blob container SAS URI taken from the Location response header, not from the body. Passwords
 * travel as JSON text inside the contracts and are serialized on the way out and deserialized in
 * ConvertToInfo on the way back. The HttpClient is the only shared state.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.AddBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.DeleteBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.UpdateBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.CustomBackupRepository;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization.InitializeBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity.CheckBackups;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity.ReinitializeBackup;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.SynchronizeBackup;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary> HTTP client for custom backup API endpoints. </summary>
public sealed class CustomBackupsClient(HttpClient httpClient) : IGetCustomBackups, IAddCustomBackup,
    IUpdateCustomBackup, IInitializeCustomBackup, ISynchronizeBackup, IGetRestoreSasUri, IPrepareIntegrityCheck,
    IDeleteCustomBackup, IResetCustomBackup, ISetBackupCorrupted
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<CustomBackupInfo[]> GetBackupsAsync(CancellationToken ct)
    {
        // GetFromJsonAsync throws on a non-success status, so this only returns null when the body
        // itself is JSON null.
        var replies = await _httpClient.GetFromJsonAsync<CustomBackupReply[]>("custom-backup", ct);

        // A null reply becomes an empty array, so callers never receive null.
        return replies?.Select(ConvertToInfo).ToArray() ?? [];
    }

    public async Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)> AddBackupAsync(Guid backupUid,
        string backupName, string? sourcePath, string? excludeFilters, TimeOnly scheduledTime,
        EncryptedPassword encryptedPassword, CancellationToken ct)
    {
        // The contract carries the password as a JSON string, which ConvertToInfo reverses with
        // JsonSerializer.Deserialize.
        var encryptedPasswordJson = JsonSerializer.Serialize(encryptedPassword);
        var body = new AddCustomBackupBody
        {
            BackupUid = backupUid,
            BackupName = backupName,
            SourcePath = sourcePath,
            ExcludeFilters = excludeFilters,
            ScheduledTime = scheduledTime,
            EncryptedPassword = encryptedPasswordJson
        };
        var response = await _httpClient.PostAsJsonAsync("custom-backup", body, ct);
        response.EnsureSuccessStatusCode();

        // Adding is stricter than the other calls: any 2xx other than 201 Created, such as 200,
        // fails this check even though EnsureSuccessStatusCode passed.
        Check.State(response.StatusCode == HttpStatusCode.Created,
                    $"Expected HTTP status code '{HttpStatusCode.Created}'");

        // The server returns the blob container SAS URI in the Location header of the 201
        // response, alongside the created backup in the body.
        var sasUri = response.Headers.Location;
        Check.State(sasUri != null, "HTTP response contained no Location header");

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var info = ConvertToInfo(reply);

        return (Backup: info, BlobContainerSasUri: sasUri);
    }

    public async Task<CustomBackupInfo> UpdateBackup(CustomBackupInfo backup, CancellationToken ct)
    {
        var body = new UpdateCustomBackupBody
        {
            BackupName = backup.Name,
            SourcePath = backup.SourcePath,
            ExcludeFilters = backup.ExcludeFilters,
            ScheduledTime = backup.ScheduledTime
        };
        // The backup Uid is not part of the body; it only identifies the target through the route,
        // so the Uid itself cannot be changed here.
        var route = CustomBackupRoutes.GetCustomBackupRoute(backup.Uid);
        var response = await _httpClient.PostAsJsonAsync(route, body, ct);
        response.EnsureSuccessStatusCode();

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");
        var info = ConvertToInfo(reply);

        return info;
    }

    public async Task DeleteBackupAsync(Guid backupUid, CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupRoute(backupUid);
        var response = await _httpClient.DeleteAsync(route, ct);

        response.EnsureSuccessStatusCode();
    }

    public async Task<Uri?> PrepareSynchronization(Guid backupUid, CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupSyncPrepareRoute(backupUid);
        // An empty POST: the backup identity in the route is all the server needs to prepare a
        // sync.
        var response = await _httpClient.PostAsync(route, content: null, ct);

        response.EnsureSuccessStatusCode();

        // Only 201 Created yields a URI; any other 2xx status, for example 204, returns null, so
        // callers must treat null as an outcome that is not an error.
        return response.StatusCode == HttpStatusCode.Created ? response.Headers.Location : null;
    }

    public async Task<ISynchronizeBackup.StartResult> StartSynchronization(Guid backupUid, long newBackupSize,
        CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupSyncStartRoute(backupUid);
        // The new size is posted as a bare JSON number, not wrapped in a body object.
        var response = await _httpClient.PostAsJsonAsync(route, newBackupSize, ct);

        // This is checked before EnsureSuccessStatusCode because 507 is not a success code and
        // would otherwise throw instead of becoming a QuotaReached result.
        if (response.StatusCode == HttpStatusCode.InsufficientStorage)
        {
            var limit = GetHeader("X-Storage-Limit");
            var used = GetHeader("X-Storage-Used");
            return new ISynchronizeBackup.QuotaReached(limit, used);
        }

        response.EnsureSuccessStatusCode();

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var backup = ConvertToInfo(reply);

        return new ISynchronizeBackup.StartSuccess(backup);

        // Local function capturing response; it requires the header to exist and its first value
        // to parse as a long, e.g. "5368709120" gives 5368709120, while a missing or non-numeric
        // value fails Check.State.
        long GetHeader(string headerName)
        {
            Check.State(response.Headers.TryGetValues(headerName, out var values), $"Missing value for header '{headerName}'");

            Check.State(long.TryParse(values.FirstOrDefault(), out var parsedValue),
                        $"Missing integer value in response header '{headerName}'");

            return parsedValue;
        }
    }

    public async Task<CustomBackupInfo> FinalizeSynchronization(Guid backupUid, long? newBackupSize, bool isCorrupted,
        string? errorMessage, CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupSyncFinalizeRoute(backupUid);

        // NewBackupSize may be null, which is sent as JSON null together with the corrupted flag
        // and optional error text.
        var body = new FinalizeSynchronizationBody { NewBackupSize = newBackupSize, IsCorrupted = isCorrupted, ErrorMessage = errorMessage };

        var response = await _httpClient.PostAsJsonAsync(route, body, ct);

        response.EnsureSuccessStatusCode();

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var backup = ConvertToInfo(reply);

        return backup;
    }

    public async Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)> ResetBackup(Guid backupUid, Guid newBackupUid,
        EncryptedPassword newPassword, CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupResetRoute(backupUid);

        // The new password is serialized to JSON text in the same way as in AddBackupAsync, so
        // ConvertToInfo can read it back from the reply.
        var body = new ResetCustomBackupBody
                   {
                       NewBackupUid = newBackupUid, NewPassword = JsonSerializer.Serialize(newPassword)
                   };

        var response = await _httpClient.PostAsJsonAsync(route, body, ct);

        // Unlike AddBackupAsync, no specific 201 status is required here; any 2xx passes as long
        // as a Location header is present.
        response.EnsureSuccessStatusCode();

        var newSasUri = response.Headers.Location;
        Check.State(newSasUri != null, "HTTP response contained no Location header");

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var backup = ConvertToInfo(reply);

        return (Backup: backup, BlobContainerSasUri: newSasUri);
    }

    public async Task<Uri?> GetRestoreSasUri(Guid backupUid, IGetRestoreSasUri.Purpose purpose, CancellationToken ct)
    {
        // Only StatisticsDatabase selects the stats route; every other Purpose value falls through
        // to the restore start route.
        var route = purpose == IGetRestoreSasUri.Purpose.StatisticsDatabase
                        ? CustomBackupRoutes.GetCustomBackupRestoreStatsRoute(backupUid)
                        : CustomBackupRoutes.GetCustomBackupRestoreStartRoute(backupUid);
        var response = await _httpClient.PostAsync(route, content: null, ct);

        response.EnsureSuccessStatusCode();

        // As in PrepareSynchronization, a 2xx other than 201 Created returns null rather than a
        // URI.
        return response.StatusCode == HttpStatusCode.Created ? response.Headers.Location : null;
    }

    public async Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)[]> PrepareIntegrityCheck(CancellationToken ct)
    {
        var response = await _httpClient.PostAsync("custom-backup/prepare-check", content: null, ct);

        response.EnsureSuccessStatusCode();

        // Each element pairs a backup reply with its own SAS URI, so every backup gets a separate
        // container URI for checking.
        var replies = await response.Content.ReadFromJsonAsync<CustomBackupWithSasReply[]>(ct);
        Check.State(replies != null, "replies != null");

        // The SAS URI is passed through unchanged; only the backup part goes through
        // ConvertToInfo.
        var backups = replies.Select(r => (ConvertToInfo(r.Backup), r.SasUri)).ToArray();

        return backups;
    }

    /// <summary>
    /// Shared by every method that reads a CustomBackupReply, so any field added to the reply must
    /// also be mapped here to reach CustomBackupInfo.
    /// </summary>
    private static CustomBackupInfo ConvertToInfo(CustomBackupReply reply)
    {
        // Server times arrive as UTC and are converted to the machine's local time, while a
        // missing LastSynchronizedUtc stays null.
        var info = new CustomBackupInfo
                   {
                       Uid = reply.Uid,
                       Name = reply.Name,
                       SourcePath = reply.SourcePath,
                       ExcludeFilters = reply.ExcludeFilters,
                       ScheduledTime = reply.ScheduledTime,
                       TotalSize = reply.TotalSize,
                       CreatedAt = reply.CreatedUtc.ToLocalTime(),
                       LastSynchronizedAt = reply.LastSynchronizedUtc?.ToLocalTime(),
                       Password = JsonSerializer.Deserialize<EncryptedPassword>(reply.EncryptedPassword),
                       IsInitialized = reply.IsInitialized,
                       IsCorrupted = reply.IsCorrupted,
                       RestorePath = reply.RestorePath
                   };

        return info;
    }

    public async Task<CustomBackupInfo> SetInitializationStatus(Guid backupUid, bool isInitialized, string? restorePath,
        CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupInitializeRoute(backupUid);

        // RestorePath travels with the initialization flag, so one call sets both together.
        var body = new InitializeCustomBackupBody { IsInitialized = isInitialized, RestorePath = restorePath };

        var response = await _httpClient.PostAsJsonAsync(route, body, ct);

        response.EnsureSuccessStatusCode();

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var backup = ConvertToInfo(reply);

        return backup;
    }

    public async Task<CustomBackupInfo> SetBackupCorrupted(Guid backupUid, bool isCorrupted, CancellationToken ct)
    {
        var route = CustomBackupRoutes.GetCustomBackupCorruptedRoute(backupUid);

        // The flag is posted as a bare JSON true or false, not as an object.
        var response = await _httpClient.PostAsJsonAsync(route, isCorrupted, ct);

        response.EnsureSuccessStatusCode();

        var reply = await response.Content.ReadFromJsonAsync<CustomBackupReply>(ct);
        Check.State(reply != null, "reply != null");

        var backup = ConvertToInfo(reply);

        return backup;
    }
}
