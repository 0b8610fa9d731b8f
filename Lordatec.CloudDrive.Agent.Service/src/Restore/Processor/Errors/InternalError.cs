/*
 * Wraps an unexpected exception as a restore error. Only its message and stack trace are kept, as
 * plain strings, so the error can be serialized without the exception object.
 */
using System;
using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors
{
    public sealed class InternalError : RestoreError
    {
        public string Message { get; [UsedImplicitly] set; }

        public string StackTrace { get; [UsedImplicitly] set; }

        public InternalError(Exception exception)
        {
            Message = exception.Message;
            StackTrace = exception.StackTrace;
        }

        /// <summary>
        /// Only for serialization purposes necessary.
        /// </summary>
        public InternalError() { }


        /// <summary>
        /// The user-facing text includes the exception message but not the stack trace.
        /// </summary>
        public override string GetMessage() => NativeLanguageSupport.Tr<InternalError>.Nls["Internal error has occured: '{0}'. Please contact your dealer.", Message];
    }
}
