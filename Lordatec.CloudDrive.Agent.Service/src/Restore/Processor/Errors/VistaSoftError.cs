using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors
{
    /// <summary>
    /// An error that VistaSoft reported while it took part in the restore.
    /// </summary>
    public sealed class VistaSoftError : RestoreError
    {
        public string Message { get; [UsedImplicitly] set; }

        public VistaSoftError(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Only for serialization purposes necessary.
        /// </summary>
        [UsedImplicitly]
        public VistaSoftError() { }

        public override string GetMessage() => NativeLanguageSupport.Tr<VistaSoftError>.Nls["VistaSoft has reported an error: '{0}'.", Message];
    }
}
