/*
 * A MonitoredFile for a single file whose only specialisation is the source file it produces. Each
 * one is a VistaSoftSourceFile.Keys built from the monitored path. The constructor passes all of
 * its arguments to the base class, reordered to match the base parameter order.
 */
using System;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Common.OS;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class EncryptionKeyFile : MonitoredFile
    {
        public EncryptionKeyFile(string                   filePath,
                                 TimerFactory             timerFactory,
                                 Action<SourceFile>       onUpdate,
                                 Action<MonitoredFile>    notifyError,
                                 FileSystemWatcherFactory watcherFactory,
                                 UploadLoopPause          uploadPause)
            : base(filePath, watcherFactory, timerFactory, onUpdate, notifyError, uploadPause) {}

        protected override VistaSoftSourceFile CreateSourceFile() => new VistaSoftSourceFile.Keys(FullPath);
    }
}
