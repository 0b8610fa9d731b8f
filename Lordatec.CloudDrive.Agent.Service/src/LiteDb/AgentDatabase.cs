/*
 * Opens a LiteDB database from a file path or an in-memory stream with the supplied mapper, then
 * makes sure the indexes on the backup-file and file-download collections exist before returning
 * it. Both Create overloads go through EnsureIndexes, so every database handed out carries the
 * same indexes.
 */
using System.Linq.Expressions;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework;
using LiteDB;

namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

public static class AgentDatabase
{
    public static LiteDatabase Create(string dbPath, BsonMapper mapper)
    {
        var database = new LiteDatabase(dbPath, mapper);
        EnsureIndexes(database);
        return database;
    }

    public static LiteDatabase Create(MemoryStream memoryStream, BsonMapper mapper)
    {
        var database = new LiteDatabase(memoryStream, mapper);
        EnsureIndexes(database);
        return database;
    }

    private static void EnsureIndexes(LiteDatabase database)
    {
        var backupFiles = LiteDbSession.GetCollection<BackupFile>(database);
        // EnsureIndex creates each named index only when it is missing, so running this on every
        // open leaves an existing database's indexes as they are.
        backupFiles.EnsureIndex("HasPermanentError", backupFile => backupFile.HasPermanentError);
        backupFiles.EnsureIndex("ErrorType", backupFile => backupFile.ErrorType);
        backupFiles.EnsureIndex("IsUploaded", backupFile => backupFile.IsUploaded);
        backupFiles.EnsureIndex("BlockedUntil", backupFile => backupFile.BlockedUntil);

        var fileDownloads = LiteDbSession.GetCollection<FileDownload>(database);
        fileDownloads.EnsureIndex("IsDownloaded", backupFile => backupFile.IsDownloaded);
    }
}
