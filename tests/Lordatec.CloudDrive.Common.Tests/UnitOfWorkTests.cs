/*
 * Builds a service provider with MediatR in scoped lifetime and the unit-of-work pipeline, then
 * checks through a shared log what happens when scoped work commits, throws, or fails while
 * preparing. Work registers two resources of different risk and two commit callbacks, then writes
 * "handled"; Resource logs its prepare and its commit or rollback. The log's order is the order
 * the pipeline followed.
 */
using System.Collections.Concurrent;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Common.Tests;

/// <summary>
/// Requests and notifications run in their own scope through the unit-of-work pipeline, wired as
/// the agent service wires it.
/// </summary>
public class UnitOfWorkTests
{
    /// <summary>
    /// A singleton, so the Work and Resource of every scope write to the queue the assertions read.
    /// </summary>
    private readonly ConcurrentQueue<string> _log = new();
    private readonly IServiceScopeFactory _scopes;

    public UnitOfWorkTests()
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton(_log)
            .AddScoped<Work>()
            .AddUnitOfWork()
            .AddMediatR(conf =>
            {
                // Scoped handlers let each scope resolve its own Work and resources.
                conf.Lifetime = ServiceLifetime.Scoped;
                conf.RegisterServicesFromAssemblyContaining<UnitOfWorkTests>().AddUnitOfWork();
            });
        _scopes = services.BuildServiceProvider().GetRequiredService<IServiceScopeFactory>();
    }

    [Fact]
    public async Task CommitCompletesResourcesByRiskAndRunsCallbacksOnlyAfterwards()
    {
        // Runs the notification in a new scope, where ChangedHandler calls Work.Change.
        await _scopes.PublishAsync(new Changed());

        // The failing callback is logged, not thrown, and does not stop the other.
        Assert.Equal(
            ["handled", "prepare database", "prepare cache", "commit database", "commit cache", "callback"],
            _log);
    }

    [Fact]
    public async Task FailingWorkRollsBackAndRunsNoCallbacks()
    {
        // The exception thrown in the scope reaches the caller unchanged.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            _scopes.RunInNewScopeAsync<Work>(work =>
            {
                work.Change();
                throw new InvalidOperationException("failed");
            }));

        Assert.Equal("failed", ex.Message);
        // Nothing was prepared, so nothing is committed and no callback runs.
        Assert.Equal(["handled"], _log);
    }

    [Fact]
    public async Task FailingPrepareRollsBackWhatWasPreparedAndRunsNoCallbacks()
    {
        await Assert.ThrowsAsync<IOException>(() =>
            _scopes.RunInNewScopeAsync<Work>(work =>
            {
                // The low-risk cache throws while preparing; the high-risk database is prepared
                // before it, so only the database is rolled back.
                work.Change(failCache: true);
                return Task.CompletedTask;
            }));

        Assert.Equal(["handled", "prepare database", "rollback database"], _log);
    }

    public sealed record Changed : INotification;

    public sealed class ChangedHandler(Work work) : INotificationHandler<Changed>
    {
        public Task Handle(Changed notification, CancellationToken cancellationToken)
        {
            work.Change();
            return Task.CompletedTask;
        }
    }

    /// <summary>A handler's work: two resources and two commit callbacks, one of them failing.</summary>
    public sealed class Work(ResourceManager resources, IExecuteOnCommit callbacks, ConcurrentQueue<string> log)
    {
        public void Change(bool failCache = false)
        {
            // Callbacks are only queued here; the first test shows they run after both commits.
            callbacks.OnCommit(() => log.Enqueue("callback"));
            callbacks.OnCommit(() => throw new InvalidOperationException("callback failed"));
            // Registered in reverse order: the risk decides the order of commit.
            resources.RegisterResource(new Resource("cache", CommitRisk.Low, failCache, log));
            resources.RegisterResource(new Resource("database", CommitRisk.High, false, log));
            log.Enqueue("handled");
        }
    }

    /// <summary>
    /// Logs each phase; with failPrepare set it throws IOException before logging, so no prepare
    /// entry appears.
    /// </summary>
    private sealed class Resource(string name, CommitRisk risk, bool failPrepare, ConcurrentQueue<string> log) : IResource
    {
        public CommitRisk Risk => risk;

        public Task<CommitOrRollback> PrepareCommitAsync()
        {
            if (failPrepare)
                throw new IOException(name);
            log.Enqueue("prepare " + name);
            // The returned delegate takes true to commit and false to roll back.
            return Task.FromResult<CommitOrRollback>(doCommit =>
            {
                log.Enqueue((doCommit ? "commit " : "rollback ") + name);
                return Task.CompletedTask;
            });
        }
    }
}
