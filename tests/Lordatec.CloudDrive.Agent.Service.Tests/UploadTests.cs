/*
 * Tests the upload pipeline against a FakeCloud built per test. Its POST endpoint records the
 * begin-upload body in _begun, and its PUT endpoint stores each encrypted chunk in _chunks by
 * index and completes _uploaded once the received chunks cover the payload. A test writes a .dcm
 * file under the layout's images folder, awaits these completion sources with a timeout, and then
 * inspects or decrypts what arrived. xUnit creates a new instance for each test, so these fields
 * and the layout are never shared between tests. _quotaReached switches the begin endpoint to a
 * 507 reply. StartService gives the usual startup order: initialize the source, resume the pause,
 * activate uploads.
 */
using System.Collections.Concurrent;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Service.VistaSoft;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.Upload;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// VistaSoft's data is watched and uploaded, encrypted in chunks, to the cloud.
/// </summary>
public sealed class UploadTests : IDisposable
{
    /// <summary>
    /// 4 MiB is 4,194,304 bytes. The completion check uses this test constant, not the ChunkSize
    /// the agent sends.
    /// </summary>
    private const int ChunkSize = 4 * 1024 * 1024;

    private readonly VistaSoftLayout _vistaSoft = new();
    private readonly ConcurrentDictionary<int, Cryptogram> _chunks = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps the awaiting test code from running inline inside the
    /// endpoint that calls TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource<BeginUploadBody> _begun = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TaskCompletionSource _uploaded = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Read at request time, so it must be set before the agent begins an upload.
    /// </summary>
    private bool _quotaReached;

    private FakeCloud CreateCloud() => new(app =>
    {
        app.MapPost("upload", async (BeginUploadBody body) =>
        {
            // TrySetResult keeps only the first begin body if the agent begins more than once.
            _begun.TrySetResult(body);
            if (_quotaReached)
            {
                return Results.Extensions.Quota();
            }
            // A new upload reports no chunks received yet.
            return Results.Json(Info(body, []));
        });
        // The route matches paths like "upload/upload-1/chunk0", binding the trailing number to
        // chunk.
        app.MapPut("upload/{uploadId}/chunk{chunk:int}", async (HttpRequest request, int chunk) =>
        {
            var form = await request.ReadFormAsync();
            using var content = new MemoryStream();
            await form.Files["file"]!.CopyToAsync(content);
            // Keyed by chunk index, so a chunk sent again overwrites the earlier copy instead of
            // being counted twice.
            _chunks[chunk] = new Cryptogram
            {
                Content = content.ToArray(),
                Nonce = Convert.FromBase64String(form["nonce"]!),
                Tag = Convert.FromBase64String(form["tag"]!)
            };
            // The begin body is already set, because chunks only follow the POST. It supplies
            // PayloadSize for the completion check.
            var body = await _begun.Task;
            var info = Info(body, _chunks.Keys.ToArray());
            // Uploading is complete once received chunks × ChunkSize reaches PayloadSize. Example:
            // with a payload of 5,000,000 bytes, one chunk covers 4,194,304 (not enough), and two
            // cover 8,388,608 (complete). The long cast keeps the product from overflowing int.
            if (info.Chunks.Length * (long)ChunkSize >= body.PayloadSize)
                _uploaded.TrySetResult();
            return Results.Json(info);
        });
    });

    /// <summary>
    /// Echoes the begin body's hash and sizes under a fixed upload ID, with the chunk indices
    /// received so far.
    /// </summary>
    private static FileUploadInfo Info(BeginUploadBody body, int[] chunks) => new()
    {
        UploadId = "upload-1", SourceFileHash = body.SourceFileHash, PayloadSize = body.PayloadSize, ChunkSize = body.ChunkSize, Chunks = chunks
    };

    [Fact]
    public async Task NewFileInTheDataIsUploadedInEncryptedChunksThatDecryptToIt()
    {
        await using var cloud = CreateCloud();
        using var service = StartService(cloud);
        await service.CreateKey();

        // One full chunk plus 12,345 bytes, so the file must arrive as exactly two chunks.
        var content = new byte[ChunkSize + 12345];
        Random.Shared.NextBytes(content);
        var patient = Path.Combine(_vistaSoft.ImagesPath, Guid.NewGuid().ToString());
        Directory.CreateDirectory(patient);
        var imageName = Guid.NewGuid() + ".dcm";
        await File.WriteAllBytesAsync(Path.Combine(patient, imageName), content);

        await _uploaded.Task.WaitAsync(TimeSpan.FromSeconds(60));
        var begun = await _begun.Task;
        // The expected cloud path is the institution UID in "N" format (32 hex digits, no
        // hyphens), then "Images", the patient folder and the file name.
        var pathName = Path.Combine(_vistaSoft.InstitutionUid.ToString("N"), "Images", Path.GetFileName(patient), imageName);
        Assert.Equal(pathName, begun.PathName);
        Assert.Equal(2, _chunks.Count);

        using var decrypted = new MemoryStream();
        foreach (var (index, cryptogram) in _chunks.OrderBy(c => c.Key))
        {
            // The first 16 ciphertext bytes must differ from the plaintext at the same offset,
            // showing the chunk was not sent in the clear.
            Assert.NotEqual(content.Skip(index * ChunkSize).Take(16), cryptogram.Content.Take(16));
            // Each chunk is decrypted with the normalized path, its index and the sender's public
            // key from the begin body, and appended in index order.
            await service.Get<Decryptor>().DecryptAsync(cryptogram, PathName.Normalize(pathName), index,
                Convert.FromBase64String(begun.SenderPublicKey), decrypted, CancellationToken.None);
        }
        Assert.Equal(content, decrypted.ToArray());
    }

    [Fact]
    public async Task InsufficientStorageReplyGivesTheQuotaReachedError()
    {
        // Set before the cloud is created so the very first begin request gets the 507 reply.
        _quotaReached = true;
        await using var cloud = CreateCloud();
        using var service = StartService(cloud);
        await service.CreateKey();

        var patient = Path.Combine(_vistaSoft.ImagesPath, Guid.NewGuid().ToString());
        Directory.CreateDirectory(patient);
        await File.WriteAllBytesAsync(Path.Combine(patient, Guid.NewGuid() + ".dcm"), new byte[1000]);
        await _begun.Task.WaitAsync(TimeSpan.FromSeconds(60));

        InsufficientQuotaError? error = null;
        // Polls every 100 ms for up to 300 rounds (about 30 s) until a BackupFile carries an
        // error, reading each time from a fresh scope.
        for (var i = 0; i < 300 && error == null; i++)
        {
            await Task.Delay(100);
            using var scope = service.Scopes.CreateScope();
            var files = scope.ServiceProvider.GetRequiredService<IRepository<BackupFile>>();
            error = (await files.Find(f => f.Error != null).FirstOrDefaultAsync())?.Error as InsufficientQuotaError;
        }
        Assert.NotNull(error);
        // These values are the ones QuotaResult puts in its storage headers.
        Assert.Equal(5000, error.QuotaSizeBytes);
        Assert.Equal(4500, error.BytesUsed);
        Assert.True(error.IsPermanent);
    }

    [Fact]
    public async Task UploadsStayPausedWhenTheWaitingUploadLoopIsRestarted()
    {
        await using var cloud = CreateCloud();
        var patient = Path.Combine(_vistaSoft.ImagesPath, Guid.NewGuid().ToString());
        Directory.CreateDirectory(patient);
        await File.WriteAllBytesAsync(Path.Combine(patient, Guid.NewGuid() + ".dcm"), new byte[1000]);
        // Built directly instead of through StartService, so UploadLoopPause.Resume is never
        // called and the loop stays paused.
        using var service = new ServiceHarness(cloud, _vistaSoft);
        service.Get<VistaSoftSourceFileProvider>().Initialize();
        await service.CreateKey();

        // Uploads are paused (the service starts so, as while VistaSoft's deployment runs): the
        // loop waits at the gate, is stopped and started again with a queue, as InitializeUploads does.
        using var scope = service.Scopes.CreateScope();
        var control = scope.ServiceProvider.GetRequiredService<UploadControl>();
        control.ActivateUploads();
        await Task.Delay(500);
        control.DeactivateUploads();
        await service.Get<UploadLoop>().Stop();
        await control.CreateInitialQueue(CancellationToken.None);
        control.ActivateUploads();
        // Waits three seconds and then expects that no begin request has reached the cloud.
        await Task.Delay(3000);
        Assert.False(_begun.Task.IsCompleted);

        // Only after Resume must the upload begin, within 30 s.
        service.Get<UploadLoopPause>().Resume(CancellationToken.None);
        await _begun.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task RemainingTimeUnderAnHourIsShownInMinutes()
    {
        var transfer = new FileTransferModel();
        FileTransferState State(long bytesTransferred) => new()
        {
            CurrentPathName = "a.dcm", CurrentFileSize = 1000, RemainingFileCount = 1, RemainingDataSize = 150_000_000, BytesTransferred = bytesTransferred
        };

        // About 1 MB/s, taken at a tenth at first: about 90 KB/s, so 150 MB take about half an hour.
        transfer.UpdateFromState(State(0));
        // Waiting more than a second makes the two states a measurable time apart for the rate
        // estimate.
        await Task.Delay(1100);
        transfer.UpdateFromState(State(1_000_000));

        Assert.EndsWith("minutes", transfer.RemainingTime);
    }

    /// <summary>
    /// The service's start for uploads: VistaSoft's data is read, uploads are free to run and
    /// switched on.
    /// </summary>
    private ServiceHarness StartService(FakeCloud cloud)
    {
        // Order matters. Initialize reads the source, Resume opens the pause, and ActivateUploads
        // switches uploads on.
        var service = new ServiceHarness(cloud, _vistaSoft);
        service.Get<VistaSoftSourceFileProvider>().Initialize();
        service.Get<UploadLoopPause>().Resume(CancellationToken.None);
        using var scope = service.Scopes.CreateScope();
        scope.ServiceProvider.GetRequiredService<UploadControl>().ActivateUploads();
        return service;
    }

    /// <summary>
    /// Disposes the layout created for this test.
    /// </summary>
    public void Dispose() => _vistaSoft.Dispose();
}

internal static class QuotaResults
{
    /// <summary>
    /// 507 Insufficient Storage with the quota and the bytes used.
    /// </summary>
    public static IResult Quota(this IResultExtensions _) => new QuotaResult();

    private sealed class QuotaResult : IResult
    {
        public Task ExecuteAsync(HttpContext context)
        {
            context.Response.StatusCode = StatusCodes.Status507InsufficientStorage;
            // The test expects these two headers to become the error's QuotaSizeBytes (5000) and
            // BytesUsed (4500).
            context.Response.Headers["X-Storage-Limit"] = "5000";
            context.Response.Headers["X-Storage-Used"] = "4500";
            return Task.CompletedTask;
        }
    }
}
