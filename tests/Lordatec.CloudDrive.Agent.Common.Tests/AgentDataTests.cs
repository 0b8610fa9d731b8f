using System.Runtime.InteropServices;
using Lordatec.CloudDrive.Agent.Common.Ipc;

namespace Lordatec.CloudDrive.Agent.Common.Tests;

/// <summary>
/// The service writes AgentData into the shared memory section and the tray reads it back, the way
/// SharedMemoryWriter and NotifyIconViewModel do.
/// </summary>
public class AgentDataTests
{
    private static AgentData ReadAsTray(string key)
    {
        using var memory = SharedMemory.OpenExistingWithRetry(key);
        using var handle = memory.Lock();
        var buffer = new byte[AgentData.SharedMemorySize];
        Marshal.Copy(handle.IntPtr, buffer, 0, buffer.Length);
        return AgentData.Read(buffer);
    }

    private static void WriteAsService(SharedMemory.SharedMemoryLock handle, AgentData data)
    {
        var buffer = new byte[AgentData.SharedMemorySize];
        data.Write(buffer);
        Marshal.Copy(buffer, 0, handle.IntPtr, buffer.Length);
    }

    [Fact]
    public void TrayReadsTheStateAndUrlTheServiceWrote()
    {
        var key = "AgentIpcTest_" + Guid.NewGuid().ToString("N");
        SharedMemory.CreateOrOpen(key, AgentData.SharedMemorySize, SharedMemory.CheckGlobalAccess(), out var memory).Dispose();
        try
        {
            using (memory)
            {
                // A fresh section reads as Uninitialized, like the data written at service start.
                Assert.Same(AgentData.Uninitialized, ReadAsTray(key));

                var running = AgentData.CreateNew("https://127.0.0.1:7097/", AgentData.State.Running);
                using (var handle = memory.Lock())
                    WriteAsService(handle, running.ChangeState(AgentData.State.UploadFailure));
                var read = ReadAsTray(key);
                Assert.Equal(AgentData.State.UploadFailure, read.ServiceState);
                Assert.Equal("https://127.0.0.1:7097/", read.Url);

                // Stopping writes Uninitialized back; the tray then offers to start the service.
                using (var handle = memory.Lock())
                    WriteAsService(handle, AgentData.Uninitialized);
                Assert.Same(AgentData.Uninitialized, ReadAsTray(key));
            }
        }
        finally
        {
            // Off Windows the section is a file in the temp folder.
            foreach (var file in Directory.GetFiles(Path.GetTempPath(), "*" + key))
                File.Delete(file);
        }
    }

    [Fact]
    public void UninitializedDataCannotChangeItsState()
    {
        // AgentDataPublisher relies on this: state changes before startup must not produce a record
        // without a url.
        Assert.ThrowsAny<Exception>(() => AgentData.Uninitialized.ChangeState(AgentData.State.Running));
        Assert.ThrowsAny<Exception>(() => AgentData.CreateNew("127.0.0.1:7097", AgentData.State.Running));
    }
}
