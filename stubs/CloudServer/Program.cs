// Stand-in for the Cloud Drive web API (routes of 003's *Routes.cs, as 008's clients call them)
// and for the portal's version API with the installer download. It keeps the accounts (keyed by the
// sign-in stand-in's "sub"; subscriptions from Cloud:Subscriptions), the provisioned agent (the
// token's "sid"), the recipient public key, uploaded chunks on disk, restores, integrity checks,
// custom backups with SAS URIs for the backup storage stand-in, stats against Cloud:QuotaBytes
// and the agent messages. Bearer tokens are checked against the sign-in stand-in (SignIn:Url).
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.WebContracts.AgentAuthorization;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.CloudDrive.WebContracts.Integrity;
using Lordatec.CloudDrive.WebContracts.Provisioning;
using Lordatec.CloudDrive.WebContracts.Restore;
using Lordatec.CloudDrive.WebContracts.Stats;
using Lordatec.CloudDrive.WebContracts.Upload;
using Lordatec.Stubs;
using Lordatec.Stubs.CloudServer;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using static Lordatec.CloudDrive.WebContracts.AgentAuthorization.AuthorizationFailureCause;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var cloud = builder.Configuration.GetSection("Cloud");
var storage = builder.Configuration.GetSection("Storage");
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.Authority = builder.Configuration["SignIn:Url"] ?? throw new InvalidOperationException("SignIn:Url missing");
    o.RequireHttpsMetadata = false;
    o.MapInboundClaims = false;
    o.Audience = cloud["Audience"];
});
builder.Services.AddAuthorization();
var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();

var store = new Store(cloud["DataPath"] ?? throw new InvalidOperationException("Cloud:DataPath missing"));
long quota = cloud.GetValue<long>("QuotaBytes");
var minAgentVersion = Version.Parse(cloud["MinAgentVersion"]!);
var integrityInterval = TimeSpan.Parse(cloud["IntegrityCheckInterval"]!);
int restorePageSize = cloud.GetValue("RestorePageSize", 100);
string storageAccount = storage["Account"]!, storageKey = storage["Key"] ?? throw new InvalidOperationException("Storage:Key missing");
var storageClient = new HttpClient();

_ = Task.Run(async () =>
{
    using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
    while (await timer.WaitForNextTickAsync())
        lock (store.Lock)
            store.SaveIfChanged();
});
app.Lifetime.ApplicationStopping.Register(() =>
{
    lock (store.Lock)
        store.SaveIfChanged();
});

var accountApi = Api(agent: false);
var agentApi = Api(agent: true);

// --- Provisioning and account ---
accountApi.MapPost(ProvisioningRoutes.ProvisionAgentRoute, (HttpContext ctx, ProvisionAgentBody body) => Locked(ctx, a =>
{
    switch (Subscription(a))
    {
        case SubscriptionStatus.None:
            return Results.Json(SubscriptionError.SubscriptionInfoMissing(), statusCode: 403);
        case SubscriptionStatus.Unknown:
            return Results.Json(SubscriptionError.SubscriptionIsInactive(), statusCode: 403);
    }
    if (a.RecipientPublicKey is not null && a.RecipientPublicKey != body.RecipientPublicKey && (a.Files.Count > 0 || a.Backups.Count > 0))
        return Results.Text("The encryption key does not match the key of the data in the cloud.", statusCode: 409);
    a.AgentSid = ctx.User.FindFirstValue("sid");
    // Backups found by a newly provisioned agent wait until its user completes their setup.
    foreach (var backup in a.Backups.Values)
        backup.IsInitialized = false;
    a.RecipientPublicKey = body.RecipientPublicKey;
    a.DataUid ??= body.LocalVistaSoftDataUid;
    if (a.VistaSoftVersion is null || Version.Parse(body.LocalVistaSoftVersion) > Version.Parse(a.VistaSoftVersion))
        a.VistaSoftVersion = body.LocalVistaSoftVersion;
    return Results.Ok(new ProvisionAgentReply { VistaSoftDataUid = a.DataUid.Value, VistaSoftVersion = a.VistaSoftVersion });
}));

accountApi.MapPost(ProvisioningRoutes.DeprovisionAgentRoute, (HttpContext ctx) => Locked(ctx, a =>
{
    if (a.AgentSid is null || a.AgentSid != ctx.User.FindFirstValue("sid"))
        return Results.Text("Another agent is provisioned for this account.", statusCode: 409);
    a.AgentSid = null;
    return Results.Ok();
}));

accountApi.MapGet(ProvisioningRoutes.AccountStateRoute, (HttpContext ctx) => Locked(ctx, a =>
    Results.Ok(new AccountStateReply { EncryptionKey = a.RecipientPublicKey!, SubscriptionStatus = Subscription(a) })));

accountApi.MapPost(ProvisioningRoutes.NotifyAgentMessageRoute, (HttpContext ctx, AgentMessagesBody body) => Locked(ctx, a =>
{
    a.Messages.AddRange(body.Messages);
    a.Messages.RemoveRange(0, Math.Max(0, a.Messages.Count - 100));
    return Results.Ok();
}));

accountApi.MapPost(ProvisioningRoutes.AccountPrepareDeleteRoute, (HttpContext ctx) => Locked(ctx, a =>
{
    a.PendingDeletion = Guid.NewGuid();
    return Results.Json(a.PendingDeletion.Value.ToString("N"), statusCode: 201);
}));

// Sent with the token of a fresh sign-in (max_age=0) that asked for the delete scope.
app.MapDelete(ProvisioningRoutes.AccountDeleteRoute, (HttpContext ctx, [FromQuery(Name = ProvisioningRoutes.DeletionUid)] Guid deletionUid) => Locked(ctx, a =>
{
    var authTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(ctx.User.FindFirstValue("auth_time") ?? "0"));
    if (ctx.User.FindFirstValue("scope")?.Split(' ').Contains("vscd_delete_account") != true || DateTimeOffset.UtcNow - authTime > TimeSpan.FromMinutes(10))
        return Results.Text("A fresh sign-in with the scope vscd_delete_account is required.", statusCode: 403);
    if (a.PendingDeletion != deletionUid)
        return Results.NotFound("Unknown deletion");
    foreach (var file in a.Files.Values.Concat(a.Uploads.Values))
        store.DeleteChunks(file);
    foreach (var backup in a.Backups.Values)
        DeleteContainer(backup.Uid);
    store.Remove(a.Sub);
    return Results.Ok();
})).RequireAuthorization();

agentApi.MapPost(ProvisioningRoutes.UpdateVersionRoute, (HttpContext ctx, [FromQuery(Name = ProvisioningRoutes.UpdateVersionParam)] string update) => Locked(ctx, a =>
{
    if (!Version.TryParse(update, out var version))
        return Results.Text("Invalid version", statusCode: 400);
    if (a.VistaSoftVersion is not null && Version.Parse(a.VistaSoftVersion) > version)
        return Results.Text(a.VistaSoftVersion, statusCode: 400);
    a.VistaSoftVersion = version.ToString();
    return Results.Text(a.VistaSoftVersion);
}));

// --- Custom backups ---
agentApi.MapGet(CustomBackupRoutes.CustomBackupRoute, (HttpContext ctx) => Locked(ctx, a =>
    Results.Ok(a.Backups.Values.OrderBy(b => b.CreatedUtc).Select(b => b.ToReply()))));

agentApi.MapPost(CustomBackupRoutes.CustomBackupRoute, (HttpContext ctx, AddCustomBackupBody body) => Locked(ctx, a =>
{
    if (a.Backups.ContainsKey(body.BackupUid))
        return Results.Conflict();
    var backup = a.Backups[body.BackupUid] = new Backup
    {
        Uid = body.BackupUid, Name = body.BackupName, SourcePath = body.SourcePath, ExcludeFilters = body.ExcludeFilters,
        ScheduledTime = body.ScheduledTime, EncryptedPassword = body.EncryptedPassword, CreatedUtc = DateTime.UtcNow, IsInitialized = true
    };
    return Results.Created(SasUri(backup.Uid), backup.ToReply());
}));

agentApi.MapPost(CustomBackupRoutes.CustomBackupPrepareCheckRoute, (HttpContext ctx) => Locked(ctx, a =>
    Results.Ok(a.Backups.Values.Where(b => b.IsInitialized).Select(b => new CustomBackupWithSasReply(b.ToReply(), SasUri(b.Uid))))));

agentApi.MapPost(CustomBackupRoutes.CustomBackupRouteTemplate, (HttpContext ctx, Guid uid, UpdateCustomBackupBody body) => WithBackup(ctx, uid, (a, b) =>
{
    (b.Name, b.SourcePath, b.ExcludeFilters, b.ScheduledTime) = (body.BackupName, body.SourcePath, body.ExcludeFilters, body.ScheduledTime);
    return Results.Ok(b.ToReply());
}));

agentApi.MapDelete(CustomBackupRoutes.CustomBackupRouteTemplate, (HttpContext ctx, Guid uid) => WithBackup(ctx, uid, (a, b) =>
{
    a.Backups.Remove(uid);
    DeleteContainer(uid);
    return Results.Ok();
}));

agentApi.MapPost(CustomBackupRoutes.CustomBackupResetRouteTemplate, (HttpContext ctx, Guid uid, ResetCustomBackupBody body) => WithBackup(ctx, uid, (a, b) =>
{
    a.Backups.Remove(uid);
    DeleteContainer(uid);
    (b.Uid, b.EncryptedPassword, b.TotalSize, b.CreatedUtc, b.LastSynchronizedUtc, b.IsCorrupted) =
        (body.NewBackupUid, body.NewPassword, 0, DateTime.UtcNow, null, false);
    a.Backups[b.Uid] = b;
    return Results.Created(SasUri(b.Uid), b.ToReply());
}));

agentApi.MapPost(CustomBackupRoutes.CustomBackupSyncPrepareRouteTemplate, (HttpContext ctx, Guid uid) => WithBackup(ctx, uid, (a, b) =>
    b.IsInitialized ? Results.Created(SasUri(uid), null) : Results.Ok()));

agentApi.MapPost(CustomBackupRoutes.CustomBackupSyncStartRouteTemplate, (HttpContext ctx, Guid uid, [FromBody] long newBackupSize) => WithBackup(ctx, uid, (a, b) =>
{
    if (a.UsedBytes - b.TotalSize + newBackupSize > quota)
        return QuotaReached(ctx, a);
    return Results.Ok(b.ToReply());
}));

agentApi.MapPost(CustomBackupRoutes.CustomBackupSyncFinalizeRouteTemplate, (HttpContext ctx, Guid uid, FinalizeSynchronizationBody body) => WithBackup(ctx, uid, (a, b) =>
{
    if (body.NewBackupSize is { } size)
        (b.TotalSize, b.LastSynchronizedUtc) = (size, DateTime.UtcNow);
    b.IsCorrupted = body.IsCorrupted;
    if (body.ErrorMessage is not null)
        app.Logger.LogWarning("Synchronization of {Backup} failed: {Error}", uid, body.ErrorMessage);
    return Results.Ok(b.ToReply());
}));

// A backup found uninitialized by a newly provisioned agent is restored too: its data is in the storage.
foreach (var route in new[] { CustomBackupRoutes.CustomBackupRestoreStatsRouteTemplate, CustomBackupRoutes.CustomBackupRestoreStartRouteTemplate })
    agentApi.MapPost(route, (HttpContext ctx, Guid uid) => WithBackup(ctx, uid, (a, b) =>
        b.TotalSize > 0 ? Results.Created(SasUri(uid), null) : Results.Ok()));

agentApi.MapPost(CustomBackupRoutes.CustomBackupInitializeRouteTemplate, (HttpContext ctx, Guid uid, InitializeCustomBackupBody body) => WithBackup(ctx, uid, (a, b) =>
{
    (b.IsInitialized, b.RestorePath) = (body.IsInitialized, body.RestorePath);
    return Results.Ok(b.ToReply());
}));

agentApi.MapPost(CustomBackupRoutes.CustomBackupCorruptedRouteTemplate, (HttpContext ctx, Guid uid, [FromBody] bool isCorrupted) => WithBackup(ctx, uid, (a, b) =>
{
    b.IsCorrupted = isCorrupted;
    return Results.Ok(b.ToReply());
}));

// --- Upload ---
agentApi.MapPost(UploadConstants.UploadFileRoute, (HttpContext ctx, BeginUploadBody body) => Locked(ctx, a =>
{
    if (body.ChunkSize <= 0 || body.PayloadSize < 0)
        return Results.BadRequest();
    var id = PathName.Normalize(body.PathName);
    bool Same(StoredFile f) => f.SourceFileHash == body.SourceFileHash && f.PayloadSize == body.PayloadSize && f.ChunkSize == body.ChunkSize;
    a.Files.TryGetValue(id, out var stored);
    if (stored is not null && Same(stored))
        return Results.Ok(stored.ToInfo());
    var pending = a.Uploads.Values.Where(u => PathName.Normalize(u.PathName) == id).ToList();
    if (pending.FirstOrDefault(Same) is { } resumed)
        return Results.Ok(resumed.ToInfo());
    if (a.UsedBytes - (stored?.PayloadSize ?? 0) + body.PayloadSize > quota)
        return QuotaReached(ctx, a);
    foreach (var old in pending)
    {
        store.DeleteChunks(old);
        a.Uploads.Remove(old.UploadId);
    }
    var upload = new StoredFile
    {
        UploadId = Guid.NewGuid().ToString("N"), PathName = body.PathName, SourceFileHash = body.SourceFileHash,
        PayloadSize = body.PayloadSize, ChunkSize = body.ChunkSize, SenderPublicKey = body.SenderPublicKey
    };
    a.Uploads[upload.UploadId] = upload;
    CompleteIfUploaded(a, upload);
    return Results.Ok(upload.ToInfo());
}));

agentApi.MapPut($"{UploadConstants.UploadFileRoute}/{{uploadId}}/chunk{{chunkId:int}}", async (HttpContext ctx, string uploadId, int chunkId) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var content = form.Files[UploadConstants.UploadStreamContentName];
    var chunk = new Chunk(form[UploadConstants.UploadHashContentName].ToString(), form[UploadConstants.UploadNonceContentName].ToString(),
        form[UploadConstants.UploadTagContentName].ToString());
    StoredFile? upload = null;
    var found = Locked(ctx, a => (upload = a.Uploads.GetValueOrDefault(uploadId)) is null ? Results.NotFound() : null!);
    if (upload is null)
        return found;
    if (content is null || chunkId < 0 || chunkId >= upload.ChunkCount)
        return Results.BadRequest();
    var file = Path.Combine(store.ChunkPath, uploadId, chunkId.ToString());
    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
    await using (var stream = File.Create(file))
        await content.CopyToAsync(stream);
    return Locked(ctx, a =>
    {
        if (!a.Uploads.ContainsKey(uploadId) && !a.Files.Values.Contains(upload))
            return Results.NotFound();
        upload.Chunks[chunkId] = chunk;
        CompleteIfUploaded(a, upload);
        return Results.Ok(upload.ToInfo());
    });
});

agentApi.MapDelete($"{FileRoutes.Files}/{{**pathName}}", (HttpContext ctx, string pathName) => Locked(ctx, a =>
{
    var id = PathName.Normalize(pathName);
    if (a.Files.Remove(id, out var file))
        store.DeleteChunks(file);
    foreach (var upload in a.Uploads.Values.Where(u => PathName.Normalize(u.PathName) == id).ToList())
    {
        store.DeleteChunks(upload);
        a.Uploads.Remove(upload.UploadId);
    }
    return Results.Ok();
}));

// --- Stats ---
agentApi.MapGet(StatsRoutes.Stats, (HttpContext ctx, [FromQuery(Name = StatsRoutes.Refresh)] bool? refresh) => Locked(ctx, a => Results.Ok(new BackupStatsInfo
{
    AvailableBytes = quota,
    UsedBytes = a.UsedBytes,
    VistaSoftUsedBytes = a.VistaSoftUsedBytes,
    VistaSoftFileCount = a.Files.Count,
    VistaSoftLastUploadUtc = a.Files.Values.Max(f => f.CompletedUtc),
    // A file whose chunks are no longer all on disk can't be restored.
    NumberOfCorruptedFiles = refresh == true
        ? a.Files.Values.Count(f => Enumerable.Range(0, f.ChunkCount).Any(i => !File.Exists(Path.Combine(store.ChunkPath, f.UploadId, i.ToString()))))
        : null
})));

// --- Restore ---
agentApi.MapPost(RestoreRoutes.Restores, (HttpContext ctx) => Locked(ctx, a =>
{
    var id = Guid.NewGuid().ToString("N");
    a.Restores[id] = [.. a.Files.Values.OrderBy(f => f.PathName, StringComparer.Ordinal)];
    return Results.Ok(new RestoreInfo { Id = id, VistaSoftDataUid = a.DataUid ?? Guid.Empty });
}));

agentApi.MapGet($"{RestoreRoutes.Restores}/{RestoreRoutes.RestoreFilesTemplate}", (HttpContext ctx, string restoreId) => Locked(ctx, a =>
{
    if (!a.Restores.TryGetValue(restoreId, out var files))
        return Results.NotFound();
    if (files.Count == 0)
        return Results.NoContent();
    int.TryParse(ctx.Request.Headers[RestoreRoutes.RestoreFilesContinuationTokenHeader], out var from);
    var page = files.Skip(from).Take(restorePageSize).Select(f => new RestoreFileInfo
    {
        PathName = f.PathName, SourceFileHash = f.SourceFileHash, PayloadSize = f.PayloadSize, ChunkSize = f.ChunkSize,
        SenderPublicKey = f.SenderPublicKey
    }).ToList();
    var next = from + page.Count;
    return Results.Ok(new RestoreFilesInfo { RestoreFiles = page, ContinuationToken = next < files.Count ? next.ToString() : null });
}));

agentApi.MapGet($"{RestoreRoutes.Restores}/{{restoreId}}/{{fileId}}/chunk{{chunkId:int}}", (HttpContext ctx, string restoreId, string fileId, int chunkId) => Locked(ctx, a =>
{
    var file = a.Restores.GetValueOrDefault(restoreId)?.FirstOrDefault(f => PathName.Normalize(f.PathName) == fileId);
    var path = Path.Combine(store.ChunkPath, file?.UploadId ?? "-", chunkId.ToString());
    if (file is null || !file.Chunks.TryGetValue(chunkId, out var chunk) || !File.Exists(path))
        return Results.NotFound();
    var headers = ctx.Response.Headers;
    headers[RestoreHeaders.ChunkHash] = chunk.Hash;
    headers[RestoreHeaders.ChunkNonce] = chunk.Nonce;
    headers[RestoreHeaders.ChunkTag] = chunk.Tag;
    headers[RestoreHeaders.ChunkSenderPublicKey] = file.SenderPublicKey;
    return Results.File(path, "application/octet-stream");
}));

agentApi.MapDelete($"{RestoreRoutes.Restores}/{RestoreRoutes.RestoreTemplate}", (HttpContext ctx, string restoreId) => Locked(ctx, a =>
    a.Restores.Remove(restoreId) ? Results.Ok() : Results.NotFound()));

// --- Integrity check: the agent checks its files against the cloud's, then learns of the rest ---
agentApi.MapGet(IntegrityRoutes.IntegrityCheckStateRoute, (HttpContext ctx) => Locked(ctx, a =>
{
    var next = a.IntegrityLastFinished + integrityInterval;
    return Results.Ok(new IntegrityCheckState
    {
        CheckIsDue = next is null ? a.Files.Count > 0 : DateTime.UtcNow >= next,
        LastFinished = a.IntegrityLastFinished,
        LastFindingsCount = a.IntegrityLastFindings,
        NextCheckExecution = next
    });
}));

agentApi.MapPost(IntegrityRoutes.CheckFilesTemplate, (HttpContext ctx, string checkId, CheckFilesBody body) => Locked(ctx, a =>
{
    var checkedIds = a.Checks.TryGetValue(checkId, out var set) ? set : a.Checks[checkId] = [];
    var reply = new Dictionary<string, FileUploadInfo?>();
    foreach (var pathName in body.PathNames)
    {
        var id = PathName.Normalize(pathName);
        checkedIds.Add(id);
        reply[pathName] = a.Files.GetValueOrDefault(id)?.ToInfo();
    }
    return Results.Ok(reply);
}));

agentApi.MapPost(IntegrityRoutes.FinalizeTemplate, (HttpContext ctx, string checkId, int findings) => Locked(ctx, a =>
{
    var checkedIds = a.Checks.TryGetValue(checkId, out var set) ? set : a.Checks[checkId] = [];
    var remaining = a.Files.Where(f => !checkedIds.Contains(f.Key)).Take(21).ToList();
    var batch = remaining.Take(20).ToList();
    checkedIds.UnionWith(batch.Select(f => f.Key));
    bool complete = remaining.Count <= 20;
    if (complete)
    {
        a.Checks.Remove(checkId);
        (a.IntegrityLastFinished, a.IntegrityLastFindings) = (DateTime.UtcNow, findings);
    }
    return Results.Ok(new FinalizeCheckReply { Files = batch.ToDictionary(f => f.Value.PathName, f => f.Value.ToInfo()), IsComplete = complete });
}));

// --- Version API of the portal and the installer download ---
app.MapGet("api/CheckVersion", (HttpRequest req, string appId) => appId != cloud["Application"]
    ? Results.NotFound()
    : Results.Ok(new
    {
        ApplicationVersion = cloud["AgentVersion"],
        DownloadLocation = $"{req.Scheme}://{req.Host}/download/VistaSoft-Cloud-Drive-Installer.exe"
    }));

app.MapGet("download/VistaSoft-Cloud-Drive-Installer.exe", () => cloud["InstallerPath"] is { } path && File.Exists(path)
    ? Results.File(Path.GetFullPath(path), "application/octet-stream")
    // Without a built installer: a placeholder that carries no signature, so the agent rejects it.
    : Results.Bytes(Encoding.UTF8.GetBytes($"VistaSoft Cloud Drive installer placeholder {cloud["AgentVersion"]}\n"), "application/octet-stream"));

// A look at the stand-in's state.
app.MapGet("/", () => Lock(() => Results.Ok(store.Accounts.Select(a => new
{
    a.Email, Subscription = Subscription(a).ToString(), Provisioned = a.AgentSid is not null, a.DataUid, a.VistaSoftVersion,
    Files = a.Files.Count, Uploading = a.Uploads.Count, a.UsedBytes, QuotaBytes = quota, Backups = a.Backups.Values.Select(b => b.ToReply()),
    a.IntegrityLastFinished, a.IntegrityLastFindings, Messages = a.Messages.TakeLast(10)
}).ToList())));

app.Run();

RouteGroupBuilder Api(bool agent)
{
    var group = app.MapGroup("").RequireAuthorization();
    group.AddEndpointFilter(async (context, next) =>
    {
        var causes = Causes(context.HttpContext, agent);
        return causes == 0 ? await next(context) : Results.Text(((int)causes).ToString(), statusCode: 403);
    });
    return group;
}

// What keeps a request from being served: the agent's version, the token's claims and, for the
// agent's backup calls, the subscription and whether this sign-in session is the provisioned agent.
AuthorizationFailureCause Causes(HttpContext ctx, bool agent)
{
    AuthorizationFailureCause causes = 0;
    var product = ctx.Request.Headers.UserAgent.ToString().Split(' ')[0].Split('/');
    if (product.Length < 2 || !Version.TryParse(product[1], out var version) || version < minAgentVersion)
        causes |= AgentVersionIncompatible;
    var user = ctx.User;
    if (user.FindFirstValue("sub") is null)
        causes |= AccountIdMissing;
    if (user.FindFirstValue("sid") is null)
        causes |= SessionIdMissing;
    if (string.IsNullOrEmpty(user.FindFirstValue("email")))
        causes |= EmailMissing;
    if (!agent || causes != 0)
        return causes;
    return Lock(() =>
    {
        var account = AccountOf(ctx);
        var subscription = Subscription(account);
        return (subscription == SubscriptionStatus.None ? CloudAgentSubscriptionInvalid : 0) |
               (subscription == SubscriptionStatus.Unknown ? SubscriptionIsInactive : 0) |
               (account.AgentSid != user.FindFirstValue("sid") ? NotProvisionedForAccount : 0);
    });
}

Account AccountOf(HttpContext ctx) => store.Get(ctx.User.FindFirstValue("sub")!, ctx.User.FindFirstValue("email") ?? "");

SubscriptionStatus Subscription(Account account) =>
    Enum.TryParse<SubscriptionStatus>(cloud[$"Subscriptions:{account.Email}"], out var status) ? status : SubscriptionStatus.None;

T Lock<T>(Func<T> f)
{
    lock (store.Lock)
        return f();
}

IResult Locked(HttpContext ctx, Func<Account, IResult> f) => Lock(() =>
{
    store.Changed();
    return f(AccountOf(ctx));
});

IResult WithBackup(HttpContext ctx, Guid uid, Func<Account, Backup, IResult> f) =>
    Locked(ctx, a => a.Backups.TryGetValue(uid, out var backup) ? f(a, backup) : Results.NotFound());

IResult QuotaReached(HttpContext ctx, Account account)
{
    ctx.Response.Headers["X-Storage-Limit"] = quota.ToString();
    ctx.Response.Headers["X-Storage-Used"] = account.UsedBytes.ToString();
    return Results.StatusCode(StatusCodes.Status507InsufficientStorage);
}

void CompleteIfUploaded(Account account, StoredFile upload)
{
    if (upload.Chunks.Count < upload.ChunkCount)
        return;
    var id = PathName.Normalize(upload.PathName);
    if (account.Files.TryGetValue(id, out var old) && old != upload)
        store.DeleteChunks(old);
    account.Uploads.Remove(upload.UploadId);
    account.Files[id] = upload;
    upload.CompletedUtc = DateTime.UtcNow;
}

Uri SasUri(Guid uid) => new($"http://{storageAccount}.blob.{storage["EndpointSuffix"]}/{uid:N}?" +
                            Sas.Sign(storageKey, storageAccount, uid.ToString("N"), "racwdl", TimeSpan.FromHours(storage.GetValue("SasHours", 8))));

// The container goes with its backup (or its old uid after a reset); the storage may be down.
void DeleteContainer(Guid uid) => _ = Task.Run(async () =>
{
    var container = uid.ToString("N");
    var request = new HttpRequestMessage(HttpMethod.Delete, $"{storage["Url"]!.TrimEnd('/')}/{container}/");
    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(
        Encoding.UTF8.GetBytes($"{storageAccount}:{Sas.Sign(storageKey, storageAccount, container, "d", TimeSpan.FromMinutes(5))}")));
    try
    {
        (await storageClient.SendAsync(request)).EnsureSuccessStatusCode();
    }
    catch (HttpRequestException e)
    {
        app.Logger.LogWarning(e, "Could not delete container {Container}", container);
    }
});
