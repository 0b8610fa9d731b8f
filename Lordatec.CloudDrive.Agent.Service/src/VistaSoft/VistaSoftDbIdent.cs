/*
 * Keeps a GUID that identifies a data directory in a .dbident file inside it, written as 32 hex
 * digits without dashes. Reading and writing go through injectable delegates. The default reader
 * turns a missing file into null, so a missing or unparsable file leads to a fresh GUID being
 * generated and written.
 */
using System.IO;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.Framework.Common.FileAccess;
using JetBrains.Annotations;
// ReSharper disable AssignNullToNotNullAttribute

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class VistaSoftDbIdent : ICreateDatabaseUidFile {
    private readonly Func<string, string> _tryReadText;
    private readonly Action<string,string> _writeAllText;
    public const string DatabaseUidFileName = ".dbident";

    public VistaSoftDbIdent(Func<string, string> tryReadText = null, Action<string,string> writeAllText = null) {
        _tryReadText = tryReadText ?? (path => {
            try {
                return SystemFile.ReadAllText(path);
            }
            catch (FileNotFoundException) {
                return null;
            }
        });
        _writeAllText = writeAllText ?? SystemFile.WriteAllText;
    }

    /// <summary>
    /// Returns the stored GUID, or generates and stores a new one when the file is missing or its
    /// content does not parse; write errors propagate.
    /// </summary>
    public Guid ReadOrCreateDatabaseUid(string baseDataPath) {
        if (!ReadDatabaseUid(baseDataPath, out var databaseUid)) {
            databaseUid = Guid.NewGuid();
            CreateDatabaseUidFile(baseDataPath, databaseUid);
        }

        return databaseUid;
    }

    [CanBeNull]
    public IOError CreateVistaSoftDataUidFile(string targetDirectory, Guid databaseUid) {
        try {
            CreateDatabaseUidFile(targetDirectory, databaseUid);
            return null;
        }
        catch (IOException e) {
            return new IOError(Path.Combine(targetDirectory, DatabaseUidFileName), true, e);
        }
    }

    private void CreateDatabaseUidFile(string targetDirectory, Guid databaseUid) {
        var filename = Path.Combine(targetDirectory, DatabaseUidFileName);
        _writeAllText(filename, databaseUid.ToString("N"));
    }

    private bool ReadDatabaseUid(string baseDataPath, out Guid databaseUid) {
        var filename = Path.Combine(baseDataPath, DatabaseUidFileName);
        var uid      = _tryReadText(filename);
        // Content in any other format, such as a dashed GUID, fails the exact N-format parse and
        // is treated like a missing file.
        if (uid != null) return Guid.TryParseExact(uid, "N", out databaseUid);

        databaseUid = Guid.Empty;
        return false;
    }
}
