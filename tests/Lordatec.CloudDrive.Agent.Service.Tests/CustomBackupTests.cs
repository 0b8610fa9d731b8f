using System.Text.Json;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// Custom backups of folders, kept with restic.
/// </summary>
public sealed class CustomBackupTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("custom-backup-").FullName;

    [Fact]
    public async Task SynchronizedFolderRestoresToTheSameFilesWithoutTheExcludedOnes()
    {
        var source = Path.Combine(_root, "source");
        Write(source, "a.txt", "first");
        Write(source, Path.Combine("sub", "b.bin"), "second");
        Write(source, Path.Combine("skip", "c.txt"), "excluded folder");
        Write(source, "d.tmp", "excluded by mask");
        await using var cloud = new FakeCloud(_ => { });
        using var service = new ServiceHarness(cloud, settings: new() { ["Restic:StorageUrl"] = Path.Combine(_root, "storage") });
        await service.CreateKey();
        var storage = service.Get<CustomBackupStorage>();
        var backup = NewBackup(service, source, string.Join(Path.PathSeparator, "skip", "*.tmp"));
        var sasUri = new Uri($"http://account.blob.localhost/{backup.Uid:N}?sv=2018-03-28&sr=c&sp=racwdl&sig=x");

        await storage.InitializeAsync(backup.Uid, backup.Password, sasUri, CancellationToken.None);
        var size = await storage.SynchronizeAsync(backup, sasUri, _ => { }, CancellationToken.None);
        var stats = await storage.GetStatsAsync(backup, sasUri, CancellationToken.None);
        var target = Path.Combine(_root, "target");
        var result = await storage.RestoreAsync(backup, target, stats.Path, sasUri, _ => { }, CancellationToken.None);

        Assert.True(size > 0);
        Assert.Equal(source, stats.Path);
        Assert.True(result.Succeeded, result.ErrorMessage);
        Assert.Equal(["a.txt", Path.Combine("sub", "b.bin")], Files(target));
        Assert.Equal("second", File.ReadAllText(Path.Combine(target, "sub", "b.bin")));
    }

    [Fact]
    public async Task BackupWhoseScheduledTimeHasComeIsStarted()
    {
        CustomBackupReply? reply = null;
        await using var cloud = new FakeCloud(app => app.MapGet("custom-backup", () => Results.Json(new[] { reply })));
        using var service = new ServiceHarness(cloud);
        await service.CreateKey();
        var backup = NewBackup(service, _root, null);
        reply = new CustomBackupReply
        {
            Uid = backup.Uid, Name = backup.Name, SourcePath = _root, ExcludeFilters = "", TotalSize = 0,
            ScheduledTime = TimeOnly.FromDateTime(DateTime.Now.AddSeconds(-1)), CreatedUtc = DateTime.UtcNow.AddDays(-1),
            LastSynchronizedUtc = null, EncryptedPassword = JsonSerializer.Serialize(backup.Password),
            IsInitialized = true, IsCorrupted = false, RestorePath = ""
        };

        await service.Send(new ScheduleSynchronizations.Request());

        var due = ((ScheduleExecution.IRequestScheduler)service.Get<RequestScheduler>()).PopNextScheduledRequests();
        var start = Assert.IsType<StartSynchronization.Request>(Assert.Single(due));
        Assert.Equal(backup.Uid, start.Backup.Uid);
    }

    private static CustomBackupInfo NewBackup(ServiceHarness service, string source, string? excludeFilters)
    {
        var uid = Guid.NewGuid();
        return new CustomBackupInfo
        {
            Uid = uid, Name = "Documents", SourcePath = source, ExcludeFilters = excludeFilters, ScheduledTime = new TimeOnly(2, 30),
            Password = service.Get<PasswordEncryption>().EncryptPassword(ServiceHarness.Secure("restic-password"), uid)
        };
    }

    private static void Write(string folder, string relativePath, string text)
    {
        var path = Path.Combine(folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    private static string[] Files(string folder) =>
        Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).Order().ToArray();

    public void Dispose() => Directory.Delete(_root, true);
}
