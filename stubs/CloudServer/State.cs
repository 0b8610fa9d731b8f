// Stand-in for the Cloud Drive web API: the accounts it keeps, saved as JSON in Cloud:DataPath
// (uploaded chunks as files beside it, under chunks/<upload id>/).
using System.Text.Json;
using Lordatec.CloudDrive.WebContracts.CustomBackups;
using Lordatec.CloudDrive.WebContracts.Provisioning;
using Lordatec.CloudDrive.WebContracts.Upload;

namespace Lordatec.Stubs.CloudServer;

public sealed class Account
{
    public string Sub = "", Email = "";
    /// <summary>The sign-in session (token "sid") of the agent provisioned for this account.</summary>
    public string? AgentSid, RecipientPublicKey, VistaSoftVersion;
    public Guid? DataUid, PendingDeletion;
    /// <summary>Completed files by file id (PathName.Normalize); uploads in progress by upload id.</summary>
    public Dictionary<string, StoredFile> Files = [], Uploads = [];
    public Dictionary<Guid, Backup> Backups = [];
    public DateTime? IntegrityLastFinished;
    public int? IntegrityLastFindings;
    public Dictionary<string, HashSet<string>> Checks = [];
    public Dictionary<string, List<StoredFile>> Restores = [];
    public List<AgentMessage> Messages = [];

    public long VistaSoftUsedBytes => Files.Values.Sum(f => f.PayloadSize);
    public long UsedBytes => VistaSoftUsedBytes + Backups.Values.Sum(b => b.TotalSize);
}

public sealed class StoredFile
{
    public string UploadId = "", PathName = "", SourceFileHash = "", SenderPublicKey = "";
    public long PayloadSize;
    public int ChunkSize;
    public Dictionary<int, Chunk> Chunks = [];
    public DateTime? CompletedUtc;

    public int ChunkCount => (int)((PayloadSize + ChunkSize - 1) / ChunkSize);

    public FileUploadInfo ToInfo() => new()
    {
        UploadId = UploadId, SourceFileHash = SourceFileHash, PayloadSize = PayloadSize, ChunkSize = ChunkSize,
        Chunks = [.. Chunks.Keys.Order()]
    };
}

public sealed record Chunk(string Hash, string Nonce, string Tag);

public sealed class Backup
{
    public Guid Uid;
    public string Name = "", SourcePath = "", ExcludeFilters = "", EncryptedPassword = "";
    public string? RestorePath;
    public TimeOnly ScheduledTime;
    public long TotalSize;
    public DateTime CreatedUtc;
    public DateTime? LastSynchronizedUtc;
    public bool IsInitialized, IsCorrupted;

    public CustomBackupReply ToReply() => new()
    {
        Uid = Uid, Name = Name, SourcePath = SourcePath, ExcludeFilters = ExcludeFilters, ScheduledTime = ScheduledTime,
        TotalSize = TotalSize, CreatedUtc = CreatedUtc, LastSynchronizedUtc = LastSynchronizedUtc,
        EncryptedPassword = EncryptedPassword, IsInitialized = IsInitialized, IsCorrupted = IsCorrupted, RestorePath = RestorePath!
    };
}

/// <summary>All accounts, by token subject; every change is made under the lock and saved.</summary>
public sealed class Store
{
    static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true };
    readonly string _file;
    readonly Dictionary<string, Account> _accounts;

    public Store(string dataPath)
    {
        Directory.CreateDirectory(dataPath);
        ChunkPath = Path.Combine(dataPath, "chunks");
        _file = Path.Combine(dataPath, "state.json");
        _accounts = File.Exists(_file) ? JsonSerializer.Deserialize<Dictionary<string, Account>>(File.ReadAllText(_file), Json)! : [];
    }

    public string ChunkPath { get; }
    public object Lock { get; } = new();
    public IEnumerable<Account> Accounts => _accounts.Values;

    public Account Get(string sub, string email)
    {
        if (!_accounts.TryGetValue(sub, out var account))
            _accounts[sub] = account = new Account { Sub = sub, Email = email };
        return account;
    }

    public void Remove(string sub) => _accounts.Remove(sub);

    bool _changed;

    public void Changed() => _changed = true;

    public void SaveIfChanged()
    {
        if (!_changed)
            return;
        _changed = false;
        File.WriteAllText(_file + ".tmp", JsonSerializer.Serialize(_accounts, Json));
        File.Move(_file + ".tmp", _file, overwrite: true);
    }

    public void DeleteChunks(StoredFile file)
    {
        var dir = Path.Combine(ChunkPath, file.UploadId);
        if (Directory.Exists(dir))
            Directory.Delete(dir, recursive: true);
    }
}
