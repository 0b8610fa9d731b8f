/*
 * Collects callbacks to run after a unit of work commits. The first registration enlists this
 * object with the ResourceManager. PrepareCommitAsync then closes it to new callbacks and returns
 * Complete, which runs every callback concurrently on commit and does nothing on rollback.
 * Callback failures and cancellations are logged rather than rethrown.
 */
using Lordatec.Framework;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Lordatec.CloudDrive.Common.UnitOfWork;

public sealed class OnCommitCallbacks : IResource, IExecuteOnCommit
{
    private readonly List<Func<Task>> _callbacks = [];

    private readonly ResourceManager _resources;

    private readonly ILogger<OnCommitCallbacks> _log;

    private bool _closed;

    public OnCommitCallbacks(ResourceManager resources, ILogger<OnCommitCallbacks> log)
    {
        _resources = resources;
        _log = log;
    }

    public void OnCommit(Func<Task> action)
    {
        lock (_callbacks)
        {
            Check.State(!_closed);
            _callbacks.Add(action);
            // Only the first callback enlists the object, so it is registered once; without
            // callbacks the manager never sees it.
            if (_callbacks.Count == 1)
            {
                _resources.RegisterResource(this);
            }
        }
    }

    CommitRisk IResource.Risk
    {
        get => CommitRisk.None;
    }

    Task<CommitOrRollback> IResource.PrepareCommitAsync()
    {
        lock (_callbacks)
        {
            Check.State(!_closed);
            // Once closed, OnCommit fails its state check, so the list no longer changes when
            // Complete reads it without the lock.
            _closed = true;
        }

        return Task.FromResult(new CommitOrRollback(Complete));
    }

    private Task Complete(bool doCommit)
    {
        if (!doCommit)
        {
            return Task.CompletedTask;
        }
        else
        {
            // InvokeCallback catches every exception, so this WhenAll does not fault because of a
            // callback.
            return Task.WhenAll(_callbacks.Select(InvokeCallback));
        }
    }

    private async Task InvokeCallback(Func<Task> callback)
    {
        try
        {
            _log.LogDebug("Invoking callback '{0}'", callback);
            await Task.Run(callback);
        }
        catch (OperationCanceledException)
        {
            _log.LogInformation("Callback '{0}' was cancelled", callback);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error when invoking callback '{0}'", callback);
        }
    }
}
