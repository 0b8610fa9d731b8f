/*
 * Describes a third-party backup synchronization that failed while talking to the cloud, with the
 * HTTP status of the failed request when there was one. The exception constructor keeps only the
 * exception's StatusCode. GetMessage gives a connection-failure text when the code is null and
 * otherwise a text that quotes the code.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class HttpError : CustomBackupError
{
    [SetsRequiredMembers]
    public HttpError(CustomBackupInfo backup, HttpRequestException exception)
        : this(backup, exception.StatusCode)
    {
    }

    [SetsRequiredMembers]
    public HttpError(CustomBackupInfo backup, HttpStatusCode? statusCode)
        : base(backup)
    {
        StatusCode = statusCode;
    }

    /// <summary>
    /// Because this constructor lacks SetsRequiredMembers, callers must set StatusCode in an object
    /// initializer, even when they set it to null.
    /// </summary>
    public HttpError()
    {
    }

    public bool HasStatusCode => StatusCode.HasValue;

    public override string GroupName => Nls["Synchronization of third-party backup rejected by cloud backend"];

    public override string GetMessage()
    {
        if (!HasStatusCode)
            return Nls["Third-party backup '{0}' failed because of an error during communication with cloud, probably internet connection failing.", Info.Name];

        return Nls["Third-party backup '{0}' failed because cloud has responded with error '{1}'.", Info.Name, StatusCode];
    }

    public required HttpStatusCode? StatusCode { get; init; }
}
