/*
 * Locates an installed VistaSoft from configured options and reads its version, server data layout
 * and encryption state from files on disk. The constructor fixes the install-based paths once, and
 * IsAvailable gates ReadVersion and ReadServerConfig. ReadServerConfig parses the deployment JSON,
 * takes the data path of the first application whose component type contains "ServerService", and
 * wraps it in a ServerConfig, which derives the backup, quality-control, key and status paths from
 * it. GetEncryptionStatus and HasActiveEncryptionKey build on ReadServerConfig and retry on
 * IOException, up to 50 failed attempts with 50 ms pauses.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Encryption;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class VistaSoftInstallation
{
   public const string DeploymentConfigName = "DeploymentConfig.json";
   public const string VersionFileName = "Version.txt";
   public const string InstitutionsConfigName = "Institutions.json";
   public const string EncryptionKeyFileName = "Encryption.key";
   public const string EncryptionStatusFileName = "EncryptionStatus.json";

   private readonly VistaSoftDbIdent _dbIdent;
   /// <summary>
   /// When false, ReadVersion reports a fixed 5.0 and no version file is looked for.
   /// </summary>
   private readonly bool _requiresVersionTxt;

   public VistaSoftInstallation(IOptions<VistaSoftOptions> options, VistaSoftDbIdent dbIdent)
   {
      _dbIdent = dbIdent;
      var installPath = options.Value.InstallPath;
      InstallPath = installPath;
      ProgramDataPath = options.Value.DataPath;
      // Stays null when no install path is configured, so callers must not assume a deployment
      // config path exists.
      DeploymentConfigPath = installPath != null
         ? Path.Combine(installPath, DeploymentConfigName)
         : null;
      _requiresVersionTxt = options.Value.RequiresVersionTxt;
      // Set only when an install path exists and the options demand a version file; otherwise
      // null.
      VersionFilePath = InstallPath != null && _requiresVersionTxt
         ? Path.Combine(InstallPath, VersionFileName)
         : null;
   }

   public string? InstallPath { get; }
   public string? ProgramDataPath { get; }
   public string? DeploymentConfigPath { get; }
   public string? VersionFilePath { get; }

   /// <summary>
   /// The version is handed out even when it is unsupported; it is null when VistaSoft is
   /// unavailable or the version file is missing, and that null goes to the helper unchanged.
   /// </summary>
   public bool CheckCompatibility(out Version? version)
   {
      version = ReadVersion();
      return VistaSoftVersionHelper.IsVersionSupported(version);
   }

   /// <summary>
   /// The checks run in a fixed order: unavailable gives null, no required version file gives 5.0,
   /// a missing file gives null, and anything else is parsed by the Version(string) constructor,
   /// which throws on malformed text.
   /// </summary>
   public Version? ReadVersion()
   {
      if (!IsAvailable)
         return null;

      if (!_requiresVersionTxt)
         return new Version(5, 0);

      // InstallPath is non-null here because IsAvailable returned true, as its MemberNotNullWhen
      // attribute declares.
      var versionFilePath = Path.Combine(InstallPath!, VersionFileName);
      if (!SystemFile.Exists(versionFilePath))
         return null;

      var versionStr = SystemFile.ReadAllText(versionFilePath);
      return new Version(versionStr);
   }

   /// <summary>
   /// Needs both a configured path and an existing directory at that path.
   /// </summary>
   [MemberNotNullWhen(true, nameof(InstallPath))]
   public bool IsAvailable => InstallPath != null && SystemFile.SafeDirectoryExists(InstallPath);

   #region ServerConfig

   /// <summary>
   /// Every path is derived from the server data path; for example, "D:\Vista\Data" gives RootPath
   /// "D:\Vista" and BackupPath "D:\Vista\Backup".
   /// </summary>
   public sealed class ServerConfig
   {
      public ServerConfig(string serverDataPath, VistaSoftDbIdent dbIdent)
      {
         ServerDataPath = serverDataPath;
         // GetDirectoryName returns null for a root such as "C:\", which has no parent and is
         // rejected here.
         RootPath = Path.GetDirectoryName(serverDataPath)
                    ?? throw new InvalidOperationException("Server service path has no parent directory!");
         // Fetched once at construction, so later changes under RootPath are not seen by this
         // instance.
         DatabaseUid = dbIdent.ReadOrCreateDatabaseUid(RootPath);
      }

      public string ServerDataPath { get; }
      public string RootPath { get; }
      public Guid? DatabaseUid { get; }
      /// <summary>
      /// GetFullPath resolves the "..", which makes the backup folder a sibling of the data folder
      /// rather than a child.
      /// </summary>
      public string BackupPath => Path.GetFullPath(Path.Combine(ServerDataPath, "..", "Backup"));
      public string QualityControlPath => Path.GetFullPath(Path.Combine(ServerDataPath, "QualityControl"));
      public string FrameworkPath => Path.GetFullPath(Path.Combine(ServerDataPath, "Framework"));
      public string KeyFilePath => Path.GetFullPath(Path.Combine(FrameworkPath, EncryptionKeyFileName));

      public string SitePath => Path.GetFullPath(Path.Combine(ServerDataPath, "Site"));
      public string EncryptionStatusFilePath => Path.GetFullPath(Path.Combine(SitePath, EncryptionStatusFileName));

      /// <summary>
      /// These two build on QualityControlPath, which is already a full path.
      /// </summary>
      public string QualityControlImagesPath => Path.Combine(QualityControlPath, "Images");
      public string QualityControlPlateChecksPath => Path.Combine(QualityControlPath, "PlateChecks");

      public string InstitutionsConfigPath => Path.Combine(ServerDataPath, "ImageManagement", InstitutionsConfigName);

      /// <summary>
      /// Returns null when the file is absent; a file containing the JSON literal null deserializes
      /// to null, and Check.State tests for that.
      /// </summary>
      public InstitutionsConfig? ReadInstitutionConfigs()
      {
         var configPath = InstitutionsConfigPath;
         if (!SystemFile.Exists(configPath))
            return null;

         var config = JsonSerializer.Deserialize<InstitutionsConfig>(SystemFile.ReadAllText(configPath));
         Check.State(config != null, "databaseConfig != null");
         return config;
      }
   }

   #endregion

   /// <summary>
   /// Check.State tests IsAvailable first. A missing deployment file gives null, and so does an
   /// empty DataPath on the matching application. First throws InvalidOperationException when no
   /// application matches.
   /// </summary>
   public ServerConfig? ReadServerConfig()
   {
      Check.State(IsAvailable, "VistaSoft is not available");

      if (!SystemFile.Exists(DeploymentConfigPath))
         return null;

      var deploymentConfig = JsonSerializer.Deserialize<DeploymentConfig>(
         SystemFile.ReadAllText(DeploymentConfigPath),
         new JsonSerializerOptions { AllowTrailingCommas = true });
      Check.State(deploymentConfig != null, "DeploymentConfig.json is invalid or not compatible");

      // The match is an ordinal, case-sensitive substring test, so a component type such as
      // "XServerServiceY" also matches.
      var dataPath = deploymentConfig.Applications.First(a => a.ComponentType.Contains("ServerService")).Configuration.DataPath;
      var config = !string.IsNullOrEmpty(dataPath) ? new ServerConfig(dataPath, _dbIdent) : null;
      return config;
   }

   #region Configuration data

   /// <summary>
   /// Parsed by name from the status file by ReadStatusFileDirectlyProtected.
   /// </summary>
   public enum EncryptionStatus
   {
      Disabled,
      Decrypting,
      Encrypting,
      Active
   }

   /// <summary>
   /// Never throws; it returns either (status, null) or (null, exception). The server config is
   /// kept across iterations, so a retry after a status-file IOException does not reread the
   /// deployment file. Both phases share one counter, so together they get at most 50 IOException
   /// failures.
   /// </summary>
   public (EncryptionStatus?, Exception?) GetEncryptionStatus()
   {
      ServerConfig? serverConfig = null;
      var tryCount = 0;
      while (true)
      {
         if (serverConfig == null)
         {
            try
            {
               serverConfig = ReadServerConfig();
            }
            catch (IOException ioEx)
            {
               tryCount++;
               if (tryCount < 50)
               {
                  Thread.Sleep(50);
                  continue;
               }

               return (null, ioEx);
            }
            catch (Exception ex)
            {
               return (null, ex);
            }
         }

         // A null here means the deployment file is missing or the server data path is empty.
         if (serverConfig == null)
            return (null, new InvalidOperationException("We have a VistaSoft without deployment config!"));

         try
         {
            var status = ReadStatusFileDirectlyProtected(serverConfig.EncryptionStatusFilePath);
            return (status, null);
         }
         catch (FileNotFoundException fnfEx)
         {
            return (null, fnfEx);
         }
         catch (IOException ioEx)
         {
            tryCount++;
            if (tryCount < 50)
            {
               Thread.Sleep(50);
               continue;
            }

            return (null, ioEx);
         }
         catch (Exception ex)
         {
            return (null, ex);
         }
      }
   }

   /// <summary>
   /// Returns true only when KeyFile.CheckPassword with a null password returns false. It returns
   /// false when VistaSoft is unavailable, the key file is absent, or every IOException retry
   /// fails. Other exceptions, such as JSON errors from ReadServerConfig, propagate to the caller.
   /// </summary>
   public bool HasActiveEncryptionKey()
   {
      if (!IsAvailable)
         return false;

      var tryCount = 0;
      while (true)
      {
         try
         {
            var serverConfig = ReadServerConfig();
            var keyFilePath = serverConfig?.KeyFilePath;
            if (!SystemFile.Exists(keyFilePath))
               return false;

            using var keyFileStream = SystemFile.Open(keyFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return !KeyFile.CheckPassword(keyFileStream, null);
         }
         catch (IOException)
         {
            tryCount++;
            if (tryCount < 50)
            {
               Thread.Sleep(50);
               continue;
            }

            return false; // We cannot say if we have an active key or not
         }
      }
   }

   /// <summary>
   /// Reads the whole file into memory, unprotects it with the machine-scope DPAPI key on Windows,
   /// then deserializes a JSON string and parses it as the enum. For example, "\"Active\"" gives
   /// Active. Enum.TryParse also accepts numeric text, so "\"2\"" gives Encrypting.
   /// </summary>
   internal static EncryptionStatus ReadStatusFileDirectlyProtected(string statusFilePath)
   {
      using var fileStream = SystemFile.OpenWithRetries(statusFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      Check.State(fileStream != null, "fileStream != null");
      // The position is reset only on seekable streams, which makes sure the copy starts at the
      // first byte.
      if (fileStream.CanSeek)
         fileStream.Position = 0;
      using var memoryStream = new MemoryStream();
      fileStream.CopyTo(memoryStream);
      // DPAPI exists on Windows only; elsewhere the status file is read as VistaSoft wrote it.
      var unprotectedData = OperatingSystem.IsWindows()
         ? ProtectedData.Unprotect(memoryStream.ToArray(), null, DataProtectionScope.LocalMachine)
         : memoryStream.ToArray();

      using var unprotectedStream = new MemoryStream(unprotectedData);
      var statusStr = JsonSerializer.Deserialize<string>(unprotectedStream)!;
      Check.State(Enum.TryParse(statusStr, out EncryptionStatus status), $"Invalid encryption status: {statusStr}");

      return status;
   }

   #endregion Configuration data

   #region Institutions.json

   /// <summary>
   /// Mirrors the JSON root of Institutions.json.
   /// </summary>
   public sealed class InstitutionsConfig
   {
      [JsonInclude]
      public List<InstitutionConfig> Institutions { get; set; } = new();
   }

   #endregion

   #region DeploymentConfig.json

   /// <summary>
   /// Matches JSON of the form
   /// {"Applications":[{"ComponentType":…,"Configuration":{"DataPath":…}}]}, with property names
   /// compared case-sensitively by default.
   /// </summary>
   private sealed class DeploymentConfig
   {
      [JsonInclude]
      public List<ApplicationNode> Applications { get; set; } = new();
   }

   private sealed class ApplicationNode
   {
      /// <summary>
      /// Defaults to empty, so a missing ComponentType never matches the Contains test and a
      /// missing DataPath makes ReadServerConfig return null.
      /// </summary>
      public string ComponentType { get; [UsedImplicitly] init; } = string.Empty;

      [JsonInclude]
      public ApplicationConfigNode Configuration { get; set; } = new();
   }

   private sealed class ApplicationConfigNode
   {
      public string DataPath { get; [UsedImplicitly] init; } = string.Empty;
   }

   #endregion DeploymentConfig.json
}
