using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   The main restore process implementation.
    /// </summary>
    public class RestoreProcess
    {
        private readonly IServiceScopeFactory _scopes;
        private readonly object _syncRoot;
        private CancellationTokenSource? _cancellation;
        private Task _currentProcessTask;

        /// <summary>
        ///   Creates a new <see cref="RestoreProcess"/>.
        /// </summary>
        /// <param name="scopes">
        ///   An <see cref="IServiceScopeFactory"/> which
        ///   can be used to create <see cref="IPipelineBehavior"/> instances
        ///   with new <see cref="IDbContext"/> instances in order to start new unit of
        ///   works.
        /// </param>
        /// <remarks>
        ///   The restore process requires a new <see cref="IDbContext"/> for every process
        ///   so it can access the database when a new DI was already used to
        ///   instantiate scoped services.
        /// </remarks>
        public RestoreProcess(IServiceScopeFactory scopes)
        {
            _scopes = scopes;
            _syncRoot = new object();
            _currentProcessTask = Task.CompletedTask;
        }


        /// <summary>
        ///   Starts a new restore and continues processing from the current state of the restore.
        /// </summary>
        /// <param name="initialRequest">
        ///   The <see cref="ExecuteRestoreStageRequest"/> which is the first stage of the restore that should be processed.
        /// </param>
        /// <param name="wasCancelled">
        ///   Whether the restore was initially cancelled.
        /// </param>
        public virtual void Start(ExecuteRestoreStageRequest initialRequest, bool wasCancelled = false)
        {
            Check.ArgumentNotNull(initialRequest, nameof(initialRequest));

            lock (_syncRoot)
            {
                // Only one run can exist at a time; Start during a running restore is a state
                // error.
                Check.State(_cancellation == null, "_cancellation == null");
                Check.State(_currentProcessTask.IsCompleted, "_currentProcessTask.IsCompleted");

                _cancellation = new CancellationTokenSource();
                // The task is stored under the lock so that Stop always sees the run that was just
                // started.
                _currentProcessTask = Run(initialRequest, wasCancelled, _cancellation.Token);
            }
        }


        /// <summary>
        ///   Requests the cancellation of the restore process if it is in progress.
        /// </summary>
        /// <returns>
        ///   A <see cref="Task"/> which will be completed as soon as the
        ///   restore process is cancelled.
        /// </returns>
        public virtual Task Stop()
        {
            lock (_syncRoot)
            {
                _cancellation?.Cancel();

                // Callers await the running task, so Stop completes only after the run has ended.
                return _currentProcessTask;
            }
        }

        private async Task Run(ExecuteRestoreStageRequest initialRequest, bool wasCancelled, CancellationToken ct)
        {
            try
            {
                ExecuteRestoreStageRequest? next = initialRequest;
                do
                {
                    // Each stage runs in a new scope with a fresh database context, as the
                    // handlers expect.
                    next = await _scopes.SendAsync(next, ct);
                }
                while (next != null);
            }
            catch (OperationCanceledException)
            {
                // We can't do anything against it anymore
            }
            catch (Exception)
            {
                // We can't do anything against it anymore
            }
            finally
            {
                // The source is disposed and cleared under the lock, so a concurrent Stop never
                // cancels a disposed source and Start can begin a new run.
                lock (_syncRoot)
                {
                    _cancellation!.Dispose();
                    _cancellation = null;
                }
            }

            // After a Stop no finished notification is sent, so the restore is treated as
            // interrupted and not finished. An error that ended the run still publishes it.
            if (!ct.IsCancellationRequested)
            {
                await _scopes.PublishAsync(new RestoreFinishedNotification
                {
                    WasCancelled = wasCancelled
                }, ct);
            }
        }
    }
}
