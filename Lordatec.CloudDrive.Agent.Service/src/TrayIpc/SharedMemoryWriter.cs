/*
 * Scoped per unit of work, this class collects changes to the AgentData record and applies them to
 * shared memory when the work commits. A transaction may either create the block once or register
 * updates; later WriteOnCommit calls are chained onto the first function, so only one commit
 * callback is registered. DoWrite serialises writes with an async lock, reads the buffer, applies
 * the function and copies the buffer back, logging failures rather than throwing. WaitForWrites
 * blocks the calling thread until the pending counter reaches zero or 15 seconds pass.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Lordatec.CloudDrive.Agent.Common.Ipc;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.Logging;
using ILogger = Lordatec.Framework.Common.Logging.ILogger;

namespace Lordatec.CloudDrive.Agent.Service.TrayIpc;

public sealed class SharedMemoryWriter
{
    private const int SharedMemorySizeBytes = AgentData.SharedMemorySize;

    private readonly IExecuteOnCommit _callbacks;
    private readonly SharedMemoryHolder _sharedMemoryHolder;
    private readonly ILogger<SharedMemoryWriter> _log;
    private volatile int _pendingWrites;
    private bool _createRequested;
    private Func<AgentData, AgentData>? _writeFunc;
    private readonly AsyncLock _asyncLock = new();

    public SharedMemoryWriter(IExecuteOnCommit callbacks,
        SharedMemoryHolder sharedMemoryHolder,
        ILogger<SharedMemoryWriter> log)
    {
        _callbacks = callbacks;
        _sharedMemoryHolder = sharedMemoryHolder;
        _log = log;
    }

    public void CreateOnCommit(AgentData agentData)
    {
        Check.State(!_createRequested, "Only one create call per transaction is supported");
        Check.State(_writeFunc == null, "Cannot create and update in the same transaction!");

        _createRequested = true;
        _callbacks.OnCommit(() => DoWrite(_ => agentData, true).IgnoreResult());
    }

    public void WriteOnCommit(Func<AgentData, AgentData> func)
    {
        if (_writeFunc != null)
        {
            var previous = _writeFunc;
            // The earlier function runs first and the new one sees its result; for example,
            // ChangeState(A) then ChangeState(B) leaves B.
            _writeFunc = d => func(previous(d));
            return;
        }

        Check.State(!_createRequested, "Cannot create and update in the same transaction!");
        _writeFunc = func;
        // The lambda reads the _writeFunc field when the commit fires, so functions chained after
        // this call are included.
        _callbacks.OnCommit(() => DoWrite(_writeFunc, false).IgnoreResult());
    }

    private async Task DoWrite(Func<AgentData, AgentData> func, bool ensureCreated)
    {
        // Incremented before waiting on the lock, so WaitForWrites also counts writes that are
        // still queued.
        Interlocked.Increment(ref _pendingWrites);
        using (await _asyncLock.EnterAsync())
        {
            // Forces the rest of the write to run as a continuation instead of inline in the
            // commit callback.
            await Task.Yield();
            try
            {
                // Open or create memory-mapped file
                var memoryLock = _sharedMemoryHolder.CreateOrOpen(out var created);
                try
                {
                    // Read current data from shared memory
                    var buffer = new byte[SharedMemorySizeBytes];
                    // A create must be the first open and an update must find the block already
                    // present; a mismatch throws into the catch below and is only logged.
                    Check.State(created == ensureCreated,
                        ensureCreated
                            ? "We create the shared memory with this call first!"
                            : "Shared memory must be created!");
                    Marshal.Copy(memoryLock.IntPtr, buffer, 0, SharedMemorySizeBytes);
                    // A create ignores whatever bytes the block holds and starts from
                    // Uninitialized.
                    var currentData = ensureCreated ? AgentData.Uninitialized : AgentData.Read(buffer);

                    // Apply the state change
                    var updatedData = func(currentData);
                    updatedData.Write(buffer);

                    // Write back to shared memory
                    Marshal.Copy(buffer, 0, memoryLock.IntPtr, SharedMemorySizeBytes);
                    _log.DebugFormat("Written IPC data with {0}", updatedData);
                }
                finally
                {
                    memoryLock.Dispose();
                }
            }
            catch (Exception lockException)
            {
                _log.WarnFormat(lockException, "Could not write agent data state for IPC with tray.");
            }

            // Runs after both successful and logged failed writes, since the catch above swallows
            // the exception.
            Interlocked.Decrement(ref _pendingWrites);
        }
    }

    public void WaitForWrites()
    {
        var sw = Stopwatch.StartNew();
        while (_pendingWrites > 0)
        {
            // Gives up after 15000 ms, polling every 100 ms.
            if (sw.ElapsedMilliseconds > 15000)
                throw new TimeoutException("Timeout while waiting for shared memory writes to complete. Pending writes: " + _pendingWrites);

            Thread.Sleep(100);
        }
    }
}
