/*
 * Models the kinds of setup failure as sealed subclasses of an abstract base, so callers tell them
 * apart by type. The static factories build instances that carry the required VistaSoft version,
 * or the required agent version and an optional download URI. The encryption error carries no
 * data, so it is exposed as one shared instance.
 */
using System.ComponentModel.DataAnnotations;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public abstract class SetupError
{
  public static readonly VistaSoftEncryptionSetupError BadVistaSoftEncryption = new();

  public static SetupError DataNotFound(string requiredVistaSoftVersion) =>
    new VistaSoftDataNotFoundSetupError
    {
      RequiredVistaSoftVersion = requiredVistaSoftVersion
    };

  public static SetupError VistaSoftTooOld(string requiredVistaSoftVersion) =>
    new VistaSoftVersionSetupError
    {
      RequiredVistaSoftVersion = requiredVistaSoftVersion
    };

  public static SetupError AgentOutdated(Version requiredAgentVersion, Uri? requiredAgentDownloadUri) =>
    new AgentOutdatedSetupError
    {
      RequiredAgentVersion = requiredAgentVersion,
      RequiredAgentDownloadUri = requiredAgentDownloadUri
    };
}

public sealed class VistaSoftEncryptionSetupError : SetupError;

public sealed class AgentOutdatedSetupError : SetupError
{
  /// <summary>
  /// The property is not marked required, so only AgentOutdated guarantees it is set; an object
  /// initializer elsewhere could leave it null.
  /// </summary>
  public Version RequiredAgentVersion { get; init; } = null!;
  public Uri? RequiredAgentDownloadUri { get; init; }
}

public sealed class VistaSoftVersionSetupError : SetupError
{
  /// <summary>
  /// A required member, so every instance must be given a version at creation.
  /// </summary>
  public required string RequiredVistaSoftVersion { get; init; }
}

public sealed class VistaSoftDataNotFoundSetupError : SetupError
{
  public required string RequiredVistaSoftVersion { get; init; }
}
