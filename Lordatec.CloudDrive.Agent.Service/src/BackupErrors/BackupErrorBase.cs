using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.BackupErrors;

/// <summary>
/// Base of the errors shown on the dashboard: errors of one type (the full type name) are grouped
/// under the group name; each one keeps when it occurred and its own message.
/// </summary>
public abstract class BackupErrorBase
{
    private ITranslateString? _nls;

    public DateTime OccurredAt { get; set; } = SystemTime.Now();

    public string ErrorType => GetType().FullName!;

    public abstract string GroupName { get; }

    public abstract string GetMessage();

    /// <summary>
    /// Translates in the context of the concrete error type.
    /// </summary>
    protected ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator(GetType());
}
