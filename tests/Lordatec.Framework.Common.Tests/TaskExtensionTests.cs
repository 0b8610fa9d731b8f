/*
 * Checks that when a faulted task is passed to IgnoreResult, its exception reaches the handler
 * installed through InstallUnhandledExceptionHandler.
 */
namespace Lordatec.Framework.Common.Tests;

public class TaskExtensionTests
{
    [Fact]
    public async Task Failure_of_an_ignored_task_reaches_the_unhandled_exception_handler()
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that reports.
        var reported = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        TaskExtension.InstallUnhandledExceptionHandler(e => reported.TrySetResult(e));

        Task.FromException(new IOException("disk gone")).IgnoreResult();

        // The five-second limit makes the test fail, rather than hang, if nothing is reported.
        var exception = await reported.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("disk gone", exception.Message);
    }
}
