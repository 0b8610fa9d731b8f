/*
 * Process-wide owner of the shared memory block that hands out locks on it. The first caller gets
 * created set to true and creates or opens the block, with global access only when the process has
 * that right; otherwise it logs a warning and passes false. Later callers just lock the existing
 * block. Dispose releases it.
 */
using Lordatec.CloudDrive.Agent.Common.Ipc;
using Lordatec.CloudDrive.Agent.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Service.TrayIpc;

public sealed class SharedMemoryHolder : IDisposable
{
    private readonly ILogger<SharedMemoryHolder> _log;
    private readonly object _sync;
    private SharedMemory? _memory;

    public SharedMemoryHolder(ILogger<SharedMemoryHolder> log)
    {
        _log = log;
        _sync = new object();
    }

    public SharedMemory.SharedMemoryLock CreateOrOpen(out bool created)
    {
        lock (_sync)
        {
            created = _memory == null;
            return created ? OpenOrCreateIntern() : _memory!.Lock();
        }
    }

    private SharedMemory.SharedMemoryLock OpenOrCreateIntern()
    {
        var access = SharedMemory.CheckGlobalAccess();

        if (!access)
        {
            _log.WarnFormat("We do not have the rights for globally shared memory!");
        }

        return SharedMemory.CreateOrOpen(AgentData.SharedMemoryName, AgentData.SharedMemorySize, access,
            out _memory);
    }


    public void Dispose()
    {
        _memory?.Dispose();
    }
}
