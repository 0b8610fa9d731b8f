using System.Net;
using System.Net.Http;
using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors
{
    /// <summary>
    /// Cloud request failure, stored with only the status code.
    /// </summary>
    public sealed class HttpError : RestoreError
    {
        public HttpStatusCode? StatusCode { get; [UsedImplicitly] set; }

        /// <summary>
        /// Don't use this one if you don't want to have a sanitized error,
        /// i.e. no internal error messages. Internal error messages may
        /// contain passwords.
        /// </summary>
        /// <param name="exception"></param>
        public HttpError(HttpRequestException exception) : this(exception.StatusCode)
        {
        }

        public bool HasStatusCode => StatusCode.HasValue;

        /// <summary>
        /// A null status code is allowed and yields the generic message.
        /// </summary>
        public HttpError(HttpStatusCode? statusCode)
        {
            StatusCode = statusCode;
        }


        /// <summary>
        /// Only for serialization purposes necessary.
        /// </summary>
        [UsedImplicitly]
        public HttpError() { }


        /// <summary>
        /// Wording depends on whether a status code was received.
        /// </summary>
        public override string GetMessage() => HasStatusCode ?
            NativeLanguageSupport.Tr<HttpError>.Nls["Cloud has responded with error {0}.", StatusCode] :
            NativeLanguageSupport.Tr<HttpError>.Nls["Cloud has responded with an error."];
    }
}
