/*
 * A restore error recording how long was waited. Its message shows the timeout in whole seconds,
 * truncated by the int cast, so 90.9 seconds is shown as 90.
 */
using System;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.RestoreErrors
{
    public sealed class TimeoutError : RestoreError
    {
        public TimeSpan Timeout { get; [UsedImplicitly] set; }

        public TimeoutError(TimeSpan timeout) => Timeout = timeout;

        [UsedImplicitly] public TimeoutError() {}

        public override string GetMessage() => Tr<TimeoutError>.Nls["VistaSoft has not replied within {0} seconds.", (int)Timeout.TotalSeconds];
    }
}
