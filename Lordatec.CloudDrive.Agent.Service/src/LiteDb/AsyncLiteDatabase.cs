/*
 * Serializes all access to one LiteDatabase. A caller first awaits AcquireLockAsync, which takes a
 * single-slot semaphore, then runs database work through Lock.WithDb, and finally disposes the
 * Lock to release the semaphore. WithDb does not touch the database on the calling thread. Instead
 * it queues the delegate to a private scheduler that runs tasks one at a time, in queue order, on
 * one dedicated background thread. The lock keeps one caller's sequence of operations from
 * interleaving with another caller's. Disposing the wrapper stops that thread once queued work
 * drains; the database itself is not disposed here.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Lordatec.Framework;
using LiteDB;

namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

public sealed class AsyncLiteDatabase : IDisposable
{
    public AsyncLiteDatabase(LiteDatabase database)
    {
        _database  = database;
        _semaphore = new SemaphoreSlim(1, 1);
        _scheduler = new StaThreadScheduler("LiteDB");
    }

    public async Task<Lock> AcquireLockAsync()
    {
        // With a debugger attached the wait has no limit, so sitting on a breakpoint while holding
        // the lock does not make other waiters fail. Otherwise, a wait longer than 300 seconds is
        // reported through Check.State.
        if (Debugger.IsAttached)
            await _semaphore.WaitAsync();
        else
        {
            bool acquired = await _semaphore.WaitAsync(TimeSpan.FromSeconds(300));
            Check.State(acquired, $"Could not acquire database lock within {300}s");
        }

        // The semaphore is held from here on, and only disposing the returned Lock releases it.
        return new Lock(_database, _semaphore, _scheduler.Factory);
    }

    public void Dispose()
    {
        _scheduler.Dispose();
    }

    public sealed class Lock : IDisposable
    {
        public Lock(LiteDatabase database, SemaphoreSlim semaphore, TaskFactory factory)
        {
            _factory   = factory;
            _database  = database;
            _semaphore = semaphore;
        }

        public void Dispose()
        {
            _semaphore.Release();
        }

        public Task<T> WithDb<T>(Func<LiteDatabase, T> op)
        {
            // The database is passed as task state instead of being captured. The task runs on the
            // scheduler's single thread and completes with op's result or its exception.
            return _factory.StartNew(s => op((LiteDatabase) s!), _database);
        }

        private readonly TaskFactory  _factory;
        private readonly LiteDatabase _database;
        private readonly SemaphoreSlim _semaphore;
    }

    /// <summary>
    /// Task scheduler backed by one thread that drains a blocking queue. On Windows the apartment
    /// state is set to STA, which has to happen before Thread.Start.
    /// </summary>
    private sealed class StaThreadScheduler : TaskScheduler, IDisposable
    {
        public StaThreadScheduler(string name)
        {
            _tasks  = new BlockingCollection<Task>();
            Factory = new TaskFactory(this);
            Thread = new Thread(ThreadMain)
                     {
                         Name         = name,
                         IsBackground = true
                     };
            if (OperatingSystem.IsWindows())
                Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
        }

        public TaskFactory Factory { get; }

        /// <summary>
        /// Tells the task library that this scheduler never runs more than one task at a time.
        /// </summary>
        public override int MaximumConcurrencyLevel => 1;

        private Thread Thread { get; }

        public void Dispose()
        {
            // _tasks is set to null at the end of the first Dispose, so repeated calls return
            // early.
            if (_tasks is null)
                return;

            // CompleteAdding lets the consuming loop in ThreadMain end once the queue is empty, so
            // Join waits for tasks already queued to finish.
            _tasks.CompleteAdding();
            Thread.Join();
            _tasks.Dispose();
            _tasks = null;
        }

        protected override void QueueTask(Task task)
        {
            _tasks!.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inline execution is allowed only on the scheduler's own thread, so a queued task
            // never runs on a caller's thread.
            return Thread == Thread.CurrentThread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks!.ToArray();
        }

        private void ThreadMain()
        {
            var previous = SynchronizationContext.Current;
            // With this context installed on the worker thread, awaits inside queued work resume
            // by posting back to the same scheduler, which keeps continuations on this thread. The
            // previous context is restored when the loop ends.
            var context  = new Context(Factory);

            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                foreach (var task in _tasks!.GetConsumingEnumerable())
                    TryExecuteTask(task);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class Context : SynchronizationContext
        {
            public Context(TaskFactory factory)
            {
                _factory = factory;
            }

            public override void Post(SendOrPostCallback callback, object? state)
            {
                Check.ArgumentNotNull(callback, nameof(callback));
                _factory.StartNew(s => callback(s), state);
            }

            public override void Send(SendOrPostCallback callback, object? state)
            {
                throw new NotSupportedException("Synchronously sending is not supported.");
            }

            public override SynchronizationContext CreateCopy()
            {
                // The context holds no per-copy state, so the same instance serves as its own
                // copy.
                return this;
            }

            private readonly TaskFactory _factory;
        }

        private BlockingCollection<Task>? _tasks;
    }

    private readonly LiteDatabase       _database;
    private readonly SemaphoreSlim      _semaphore;
    private readonly StaThreadScheduler _scheduler;
}
