using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors
{
    /// <summary>
    /// VistaSoft could not restore its database from the downloaded data.
    /// </summary>
    public sealed class RestoreByVistaSoftwareError : RestoreError
    {
        public string Message { get; [UsedImplicitly] set; }

        public RestoreByVistaSoftwareError(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Only for serialization purposes necessary.
        /// </summary>
        [UsedImplicitly]
        public RestoreByVistaSoftwareError() { }

        public override string GetMessage() => NativeLanguageSupport.Tr<RestoreByVistaSoftwareError>.Nls["The restore of the data by VistaSoft has failed: '{0}'. Please contact your dealer.", Message];
    }
}
