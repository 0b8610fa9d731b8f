/*
 * Immutable result describing the agent's setup state: whether it is linked, the account email and
 * details URI, the base and VistaSoft data paths, whether the VistaSoft data UID matches, whether
 * cloud data exists, an optional setup error and hint flags. The constructor rejects a linked
 * status without an email, and HasSetupError lets callers read SetupError as non-null once it
 * returns true.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

/// <summary>
/// Reveals whether agent is set up (i.e. db file exists, user is authenticated and VistaSoft base data directory was successfully determined).
/// </summary>
public sealed class GetSetupStatusResponse
{
  public GetSetupStatusResponse(bool isLinked, string? email, string? accountDetailsUri, string? baseDataPath, List<string> vistaSoftPaths, bool vistaSoftDataUidMatch, bool hasCloudData, SetupError? setupError = default, SetupHint hints = SetupHint.None)
  {
    // A linked status requires a non-empty email, while an unlinked status may carry any email,
    // including null.
    Check.Argument(!isLinked || email.IsNotNullOrEmpty(), $"{nameof(Email)} must be set on linked status");

    IsLinked = isLinked;
    Email = email;
    AccountDetailsUri = accountDetailsUri;
    BaseDataPath = baseDataPath;
    VistaSoftDirectories = vistaSoftPaths;
    VistaSoftDataUidMatch = vistaSoftDataUidMatch;
    SetupError = setupError;
    HasCloudData = hasCloudData;
    Hints = hints;
  }

  public bool IsLinked { get; }
  public string? Email { get; }
  public string? AccountDetailsUri { get; }
  public string? BaseDataPath { get; }
  public List<string> VistaSoftDirectories { get; }
  public bool VistaSoftDataUidMatch { get; }
  public SetupError? SetupError { get; }

  /// <summary>
  /// The attribute tells nullability analysis that SetupError is non-null whenever this returns
  /// true, so callers need no extra null check.
  /// </summary>
  [MemberNotNullWhen(true, nameof(SetupError))]
  public bool HasSetupError => SetupError != null;

  public bool HasCloudData { get; }
  public SetupHint Hints { get; } = SetupHint.None;
}
