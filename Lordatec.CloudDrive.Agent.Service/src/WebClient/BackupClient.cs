/*
 * Wraps the backup web API for the agent: starting and sending file uploads in chunks, deleting
 * files, reading stats, running a restore, and driving integrity checks. Every method makes its
 * request through the one shared HttpClient. It then throws on an unexpected status, reads the
 * JSON reply and maps wire DTOs to the agent's own types. The upload, restore and integrity calls
 * are keyed by an id or Guid that the caller passes back on later calls. A few statuses are
 * handled as ordinary results before the success check: 507 on upload start, 404 on chunk upload
 * and 204 on restore listing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.WebContracts.Integrity;
using Lordatec.CloudDrive.WebContracts.Restore;
using Lordatec.CloudDrive.WebContracts.Stats;
using Lordatec.CloudDrive.WebContracts.Upload;
using Lordatec.Framework;
using BackupStatsInfo = Lordatec.CloudDrive.WebContracts.Stats.BackupStatsInfo;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary>
/// Implements the backup API entrypoints exposed by web-server to allow backup clients to backup to the cloud.
/// </summary>
/// <param name="httpClient">
/// The <see cref="HttpClient"/> to use being configured with base address of API service and the authentication header.
/// </param>
public sealed class BackupClient(
    HttpClient httpClient)
    : IUploadFile,
        IGetBackupStats,
        IStartRestore,
        IFinalizeRestore,
        IDownloadChunk,
        IGetIntegrityCheckState,
        RunIntegrityCheck.ICheckUploadIntegrity
{
    /// <summary>
    /// Holds no per-call state, so one instance can serve all interfaces; relative paths such as
    /// "upload" resolve against the client's base address.
    /// </summary>
    private readonly HttpClient _httpClient = httpClient;

    /// <inheritdoc />
    public async Task<BeginUploadResult> BeginUploadAsync(
        string pathName,
        long payloadSize,
        int chunkSize,
        string fileHash,
        byte[] senderPublicKey,
        CancellationToken cancellationToken)
    {
        // The public key travels as a Base64 string inside the JSON body, while the other fields
        // are sent as given.
        var response = await _httpClient.PostAsJsonAsync(
            "upload",
            new BeginUploadBody
            {
                PathName = pathName, PayloadSize = payloadSize, ChunkSize = chunkSize, SourceFileHash = fileHash,
                SenderPublicKey = Convert.ToBase64String(senderPublicKey)
            },
            cancellationToken);

        // This check must run before EnsureSuccessStatusCode, which would otherwise turn 507 into
        // an exception instead of a quota result.
        if (response.StatusCode == HttpStatusCode.InsufficientStorage)
        {
            // Both headers are mandatory on a 507; if either is absent or not an integer,
            // Check.State fails rather than returning a partial quota result.
            var limit = GetIntHeader("X-Storage-Limit");
            var used = GetIntHeader("X-Storage-Used");

            return new BeginUploadQuotaReached
            {
                QuotaSizeBytes = limit,
                BytesUsed = used
            };
        }

        // Any other non-success status, such as 400 or 500, throws here.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<FileUploadInfo>(cancellationToken);
        // A body that deserializes to null (for example the literal JSON null) is treated as a
        // broken reply.
        Check.State(result != null, $"{nameof(result)} != null");

        return new BeginUploadSuccess(ConvertToUploadInfo(result));

        // This local function reads from the captured response and parses into a long, so values
        // above int range, such as 10995116277760, still fit; only the first value of a repeated
        // header is used.
        long GetIntHeader(string headerName)
        {
            Check.State(response.Headers.TryGetValues(headerName, out var quotaValues), $"Missing value for header '{headerName}'");
            Check.State(long.TryParse(quotaValues.FirstOrDefault(), out var value),
                $"Missing integer value in response header '{headerName}'");
            return value;
        }
    }

    /// <inheritdoc />
    public async Task<UploadInfo?> UploadChunkAsync(
        string uploadId,
        int chunk,
        string hashOfChunk,
        Cryptogram cryptogram,
        CancellationToken cancellationToken)
    {
        // Each chunk goes as its own PUT to a URI built from the upload id and chunk number.
        var request = new HttpRequestMessage(HttpMethod.Put, UploadConstants.UploadChunkUri(uploadId, chunk));
        // Only the ciphertext is streamed as the file part; the nonce and tag needed to decrypt it
        // follow as separate Base64 text fields.
        using var chunkContent = new StreamContent(new MemoryStream(cryptogram.Content));

        using var hashContent = new StringContent(hashOfChunk);
        using var formContent = new MultipartFormDataContent();
        formContent.Add(hashContent, "hashOfChunk");
        // The part's file name carries the chunk number, e.g. chunk 3 is sent as "chunk3".
        formContent.Add(chunkContent, "file", $"chunk{chunk}");
        formContent.Add(new StringContent(Convert.ToBase64String(cryptogram.Nonce)), "nonce");
        formContent.Add(new StringContent(Convert.ToBase64String(cryptogram.Tag)), "tag");

        // Replaces the multipart content's Content-Disposition header with a plain form-data
        // value.
        formContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
        request.Content = formContent;

        var response = await _httpClient.SendAsync(request, cancellationToken);
        
        // A 404 is reported to the caller as null instead of an exception, so the caller decides
        // how to react.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        
        response.EnsureSuccessStatusCode();

        var upload = await response.Content.ReadFromJsonAsync<UploadInfo>(cancellationToken);
        Check.State(upload != null, $"{nameof(upload)} != null");
        return upload;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string pathName, CancellationToken cancellationToken)
    {
        var response = await _httpClient.DeleteAsync(FileRoutes.File(pathName), cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc />
    public async Task<BackupStatsInfo> GetStatsAsync(bool refresh, CancellationToken cancellationToken)
    {
        // GetFromJsonAsync throws on a non-success status by itself, so no explicit status check
        // is needed here.
        var result = await _httpClient.GetFromJsonAsync<BackupStatsInfo>(StatsRoutes.GetStats(refresh),
            cancellationToken);
        Check.State(result != null, $"{nameof(result)} != null");
        return result;
    }

    /// <inheritdoc />
    public async Task<RestoreInfo> StartRestoreAsync(CancellationToken cancellationToken)
    {
        // Starting a restore sends an empty POST; the new restore's details come back in the JSON
        // reply.
        var response = await _httpClient.PostAsync("restore", content: null, cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<RestoreInfo>(cancellationToken);
        Check.State(result != null, $"{nameof(result)} != null");
        return result;
    }

    /// <inheritdoc />
    public async Task<RestoreFilesInfo> GetRestoreFiles(string restoreId, string? continuationToken, CancellationToken cancellationToken)
    {
        var request = new HttpRequestMessage(HttpMethod.Get,
            RestoreRoutes.RestoreFiles(restoreId));
        // The first page is requested without the header; later pages pass the token from the
        // previous reply.
        if (!string.IsNullOrEmpty(continuationToken))
        {
            request.Headers.Add("X-Continuation-Token", continuationToken);
        }
        
        var response = await _httpClient.SendAsync(request, cancellationToken);

        // Must come before reading JSON: 204 is a success status but has no body, so deserializing
        // would fail.
        if (response.StatusCode == HttpStatusCode.NoContent) // No restore files found; no problem, an empty array has to be returned.
        {
            return new RestoreFilesInfo {RestoreFiles = [], ContinuationToken = null};
        }
        
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<RestoreFilesInfo>(cancellationToken);
        Check.State(result != null, $"{nameof(result)} != null");
        return result;
    }

    /// <inheritdoc />
    public async Task FinalizeRestoreAsync(string restoreId, CancellationToken cancellationToken)
    {
        var response = await _httpClient.DeleteAsync(RestoreRoutes.Restore(restoreId), cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc />
    public async Task<DownloadedChunkData> DownloadAsync(string restoreId, string fileId, int chunkId,
        CancellationToken cancellationToken)
    {
        // The chunk bytes are the body, and the hash, nonce and tag arrive as custom response
        // headers.
        var response = await _httpClient.GetAsync(RestoreRoutes.DownloadChunk(restoreId, fileId, chunkId), cancellationToken);
        response.EnsureSuccessStatusCode();

        // All three headers are required; a missing header makes GetValues throw, and a blank one
        // fails the state check.
        var chunkHash = GetHeaderValue(response, "Lordatec-CloudDrive-ChunkHash", "chunk hash");
        var chunkNonce = GetHeaderValue(response, "Lordatec-CloudDrive-ChunkNonce", "chunk nonce");
        var chunkTag = GetHeaderValue(response, "Lordatec-CloudDrive-ChunkTag", "chunk tag");

        // The body is read only after all headers have passed validation, so a bad reply fails
        // before the download is buffered.
        var data = new DownloadedChunkData
        {
            Data = new Cryptogram
            {
                Content = await response.Content.ReadAsByteArrayAsync(cancellationToken),
                Nonce = ConvertFromBase64String(chunkNonce),
                Tag = ConvertFromBase64String(chunkTag),
            },
            Hash = chunkHash
        };

        return data;
    }

    /// <summary>
    /// GetValues throws when the header is absent, and SingleOrDefault throws when it has more than
    /// one value, so exactly one non-blank value passes.
    /// </summary>
    private static string GetHeaderValue(HttpResponseMessage response, string headerName, string description)
    {
        var value = response.Headers.GetValues(headerName).SingleOrDefault();
        Check.State(!string.IsNullOrWhiteSpace(value), $"API returned empty {description}");
        return value;
    }

    /// <summary>
    /// Throws FormatException if the header is not valid Base64.
    /// </summary>
    private static byte[] ConvertFromBase64String(string base64String) => Convert.FromBase64String(base64String);

    /// <inheritdoc />
    public async Task<Dictionary<string, UploadInfo>> CheckFilesAsync(
        Guid checkUid,
        IReadOnlySet<string> pathNames,
        CancellationToken ct)
    {
        // An empty Guid or an empty path set is rejected before any request is sent.
        Check.Argument(checkUid != Guid.Empty, $"{nameof(checkUid)} != Guid.Empty");
        Check.Argument(pathNames.Count > 0, $"{nameof(pathNames)}.Count > 0");

        // The Guid is formatted with "N", giving 32 hex digits without hyphens, in the route; the
        // set is copied into the body's collection.
        var response = await _httpClient.PostAsJsonAsync(
            IntegrityRoutes.CheckFiles(checkUid.ToString("N")),
            new CheckFilesBody { PathNames = [.. pathNames] },
            ct);
        response.EnsureSuccessStatusCode();

        // The reply maps each path name to its stored upload info, and each value is converted to
        // the agent's UploadInfo.
        var dict = await response.Content.ReadFromJsonAsync<Dictionary<string, FileUploadInfo>>(ct);
        Check.State(dict != null, "Invalid JSON response from CheckFiles");

        return dict.ToDictionary(
            kvp => kvp.Key,
            kvp => ConvertToUploadInfo(kvp.Value));
    }

    /// <inheritdoc />
    public async Task<(Dictionary<string, UploadInfo> files, bool isComplete)> TryFinalizeCheckAsync(
        Guid checkUid, int findings, CancellationToken ct)
    {
        Check.Argument(checkUid != Guid.Empty, $"{nameof(checkUid)} != Guid.Empty");

        // The findings count is passed through the route, and the POST has no body.
        var response = await _httpClient.PostAsync(IntegrityRoutes.Finalize(checkUid.ToString("N"), findings), content: null, ct);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<FinalizeCheckReply>(ct);
        Check.State(result != null, "Invalid JSON response from CheckFiles");
        // A reply that is neither complete nor carries files to re-check would leave the caller
        // stuck, so it is rejected.
        Check.State(result.Files.Count > 0 || result.IsComplete, 
            "Either we have unchecked files, or the check is complete. But we received an incomplete check without files!");

        return (
            result.Files.ToDictionary(
                kvp => kvp.Key,
                kvp => ConvertToUploadInfo(kvp.Value)),
            result.IsComplete);
    }

    /// <inheritdoc />
    public async Task<IntegrityCheckStateBrief> GetIntegrityCheckStateAsync(CancellationToken cancellationToken)
    {
        // Returns only the brief view of the server's schedule and last-run data.
        var response = await _httpClient.GetAsync("integrity/state", cancellationToken);
        response.EnsureSuccessStatusCode();

        var state = await response.Content.ReadFromJsonAsync<IntegrityCheckState>(cancellationToken);
        Check.State(state != null, $"{nameof(state)} != null");
        return ConvertToBrief(state);
    }

    /// <summary>
    /// The attribute lets callers that pass a non-null DTO use the result without a null check; the
    /// chunk list is copied into a new collection.
    /// </summary>
    [return: NotNullIfNotNull(nameof(dto))]
    private static UploadInfo? ConvertToUploadInfo(FileUploadInfo? dto) =>
        dto is null ? null : new UploadInfo
        {
            UploadId = dto.UploadId,
            SourceFileHash = dto.SourceFileHash,
            PayloadSize = dto.PayloadSize,
            ChunkSize = dto.ChunkSize,
            Chunks = [.. dto.Chunks]
        };

    /// <summary>
    /// The server's NextCheckExecution becomes NextExecution; the other fields keep their names.
    /// </summary>
    private static IntegrityCheckStateBrief ConvertToBrief(IntegrityCheckState dto) =>
        new()
        {
            LastFinished = dto.LastFinished,
            LastFindingsCount = dto.LastFindingsCount,
            CheckIsDue = dto.CheckIsDue,
            NextExecution = dto.NextCheckExecution,
        };
}
