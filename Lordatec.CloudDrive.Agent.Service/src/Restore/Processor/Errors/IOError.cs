/*
 * Records a failed read from or write to a filesystem path as a restore error. The user message
 * names the path and the kind of access. The exception text is kept separately in Message and does
 * not appear in GetMessage.
 */
using System.IO;
using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors
{
    public sealed class IOError : RestoreError
    {
        public string Path { get; [UsedImplicitly] set; }

        public bool WriteAccess { get; [UsedImplicitly] set; }

        public string Message { get; [UsedImplicitly] set; }

        public IOError(string path, bool writeAccess, IOException e = null)
        {
            Path = path;
            WriteAccess = writeAccess;
            // Message stays null when no exception is passed, such as for a failure that did not
            // come from an IOException.
            Message = e?.Message;
        }

        /// <summary>
        /// Only for serialization purposes necessary.
        /// </summary>
        [UsedImplicitly]
        public IOError() { }


        public override string GetMessage()
        {
            return WriteAccess ?
                NativeLanguageSupport.Tr<IOError>.Nls["Error while trying to write to the path '{0}' has occured.", Path] :
                NativeLanguageSupport.Tr<IOError>.Nls["Error while trying to read from the path '{0}' has occured.", Path];
        }
    }
}
