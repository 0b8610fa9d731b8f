/*
 * Coordinates a unit of work over registered resources using an interlocked state: Open,
 * Committing, Committed, Completed. CommitAsync prepares each resource in Risk order and queues
 * the returned callbacks. CompleteIntern then drains the queue, passing true until a callback
 * fails and false after that. RollbackAsync and disposal of an unfinished unit skip the prepare
 * step, so their completion only moves the state and reports the error.
 */
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Common.UnitOfWork;

public sealed class ResourceManager : IAsyncDisposable, IDisposable
{
    private enum State
    {
        Open,
        Committing,
        Committed,
        Completed
    }

    private readonly HashSet<IResource> _resources = [];

    private volatile int _state;

    private Queue<CommitOrRollback>? _callbacks;

    public void RegisterResource(IResource resource)
    {
        // The value 0 is State.Open, so registration is rejected once commit, rollback or disposal
        // has started.
        Check.State(_state == 0, "Can only register resources when unit of work is in state open");
        lock (_resources)
        {
            _resources.Add(resource);
        }
    }

    public async Task RollbackAsync(Exception e)
    {
        Check.State(
            Interlocked.CompareExchange(ref _state, (int)State.Committing, (int)State.Open) == (int)State.Open,
            "Only rollback when unit of work is in state open");

        await Complete(new AggregateException(e));
    }

    public async Task CommitAsync()
    {
        Check.State(
            Interlocked.CompareExchange(ref _state, (int)State.Committing, (int)State.Open) == (int)State.Open,
            "Only commit when unit of work is in state open");

        // Resources are prepared in ascending CommitRisk order, and the queue keeps that order for
        // completion.
        foreach (var resource in _resources.OrderBy(r => r.Risk))
        {
            try
            {
                var callback = await resource.PrepareCommitAsync();

                _callbacks ??= new Queue<CommitOrRollback>();
                _callbacks.Enqueue(callback);
            }
            catch (Exception ex)
            {
                // If a prepare step fails, completion runs with that error, so callbacks that are
                // already queued receive false.
                await Complete(new AggregateException(ex));
                throw;
            }
        }

        await Complete();
    }

    private async Task Complete(AggregateException? aggregateException = null)
    {
        aggregateException = await CompleteIntern(aggregateException);
        if (aggregateException != null)
        {
            // A single error is rethrown unwrapped. For example, one prepare failure surfaces as
            // its original exception, while two failures surface as an AggregateException.
            if (aggregateException.InnerExceptions.Count == 1)
            {
                throw aggregateException.InnerExceptions[0];
            }
            else
            {
                throw aggregateException;
            }
        }
    }

    private async Task<AggregateException?> CompleteIntern(AggregateException? aggregateException)
    {
        Check.State(
            Interlocked.CompareExchange(ref _state, (int)State.Committed, (int)State.Committing) == (int)State.Committing,
            "Only complete when unit of work is in state open");

        while (_callbacks?.TryDequeue(out var callback) == true)
        {
            try
            {
                // The flag is true only while no error has been collected. For a queue A, B, C
                // where B throws, A and B get true and C gets false.
                await callback(aggregateException == null);
            }
            catch (Exception ex)
            {
                // The new exception is appended after the earlier inner exceptions, which keeps
                // the failures in order.
                aggregateException = new AggregateException(aggregateException?.InnerExceptions.Append(ex) ?? new[] { ex });
            }
        }

        Check.State(
            Interlocked.CompareExchange(ref _state, (int)State.Completed, (int)State.Committed) == (int)State.Committed,
            "The unit of work state changed while completing the unit of work");

        return aggregateException;
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        // Moving the state from Open to Committing lets CompleteIntern run; a unit that has
        // already completed is left alone.
        var state = Interlocked.CompareExchange(ref _state, (int)State.Committing, (int)State.Open);
        if (state == (int)State.Completed)
        {
            // completed
            return;
        }

        Check.State(
            state == (int)State.Open,
            "Disposal during transitory states (not completed or not open) signal an error in UnitOfWorkBehavior");

        // The unfinished unit is completed as failed, but the returned error is discarded, so
        // disposal does not throw for it.
        await CompleteIntern(new AggregateException(new InvalidOperationException("Unit of work was not completed before scope was disposed")));
    }

    void IDisposable.Dispose()
    {
        ((IAsyncDisposable)this).DisposeAsync().GetAwaiter().GetResult();
    }
}
