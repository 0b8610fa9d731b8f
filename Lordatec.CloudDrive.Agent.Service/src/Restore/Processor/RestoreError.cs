using System.Text.Json.Serialization;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{

    /// <summary>
    ///   Describes an error that happened during a restore,
    /// </summary>
    [JsonDerivedType(typeof(HttpError))]
    [JsonDerivedType(typeof(IOError))]
    [JsonDerivedType(typeof(VistaSoftError))]
    [JsonDerivedType(typeof(InternalError))]
    [JsonDerivedType(typeof(RestoreByVistaSoftwareError))]
    public abstract class RestoreError
    {
        /// <summary>
        ///   Gets the message which describes the error.
        /// </summary>
        public abstract string GetMessage();
    }
}
