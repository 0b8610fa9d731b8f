/*
 * A restore error that carries a message and optional technical details. The parameterless
 * constructor and the setters marked UsedImplicitly let an instance be filled in property by
 * property.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.RestoreErrors
{
    public sealed class InternalVistaSoftError : RestoreError
    {
        public const string ErrorType = "InternalError";

        public const string MessageParam = "error-message";

        public const string DetailsParam = "technical-details";

        public string                                                  Message          { get; [UsedImplicitly] set; }
        public string                                                  TechnicalDetails { get; [UsedImplicitly] set; }

        public InternalVistaSoftError(string errorMessage, string technicalDetails = null)
        {
            Message          = errorMessage;
            TechnicalDetails = technicalDetails;
        }

        public InternalVistaSoftError() {}

        /// <summary>
        /// Only Message is placed into the translated user-facing text; TechnicalDetails does not
        /// appear in it.
        /// </summary>
        public override string GetMessage() => Tr<InternalVistaSoftError>.Nls["Unexpected error in VistaSoft has occured: '{0}'. Please contact your dealer.", Message];
    }
}
