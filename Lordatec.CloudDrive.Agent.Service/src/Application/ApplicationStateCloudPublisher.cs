/*
 * Turns application state changes into message keys, queues them, and passes them in batches to an
 * agent-message sink. The notification handler only enqueues. The enqueue that finds the queue
 * empty dispatches a SendMessagesRequest without awaiting it, so messages that arrive before the
 * send runs join the same batch. The send handler holds the queue's semaphore from peek until it
 * clears the queue (success) or unlocks it (failure), so Enqueue waits while a send is in flight.
 * On failure it schedules another send after one minute and rethrows.
 */
using Lordatec.Framework.Common;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class ApplicationStateCloudPublisher :
    INotificationHandler<ApplicationStateChangedNotification>,
    IRequestHandler<ApplicationStateCloudPublisher.SendMessagesRequest>
{
    public sealed record Message(string Content, DateTimeOffset Timestamp);

    public interface INotifyAgentMessage
    {
        Task NotifyMessageAsync(IReadOnlyList<Message> messages, CancellationToken cancellationToken);
    }

    public sealed class SendMessagesRequest : IRequest
    {
    }

    /// <summary>
    /// The semaphore is never released on its own. Every LockAndPeek must be followed by exactly
    /// one Unlock or UnlockAndClear, or every later Enqueue waits indefinitely.
    /// </summary>
    public sealed class Queue
    {
        public bool Enqueue(string message)
        {
            _mutex.Wait();
            try
            {
                // Only the first message into an empty queue returns true. For example, with two
                // state changes before a send, the first returns true and the second returns false
                // and rides in the same batch. After a failed send the queue stays non-empty, so
                // new messages wait for the one-minute retry.
                bool notYetTriggerAgentMessageNotification = _queue.Count == 0;
                _queue.Add(new Message(message, DateTimeOffset.UtcNow));
                return notYetTriggerAgentMessageNotification;
            }
            finally
            {
                _mutex.Release();
            }
        }

        public IReadOnlyList<Message> LockAndPeek()
        {
            _mutex.Wait();
            // Returns the live list while still holding the semaphore, so nothing can be added
            // while the caller reads it.
            return _queue;
        }

        public void UnlockAndClear()
        {
            // Assigns a new list instead of clearing the old one, so the reference handed out by
            // LockAndPeek is left unchanged.
            _queue = [];
            _mutex.Release();
        }

        public void Unlock()
        {
            _mutex.Release();
        }

        private readonly SemaphoreSlim _mutex = new(1, 1);
        private List<Message> _queue = [];
    }

    public ApplicationStateCloudPublisher(Queue queue, INotifyAgentMessage notifyAgentMessage, IServiceScopeFactory scopes)
    {
        _queue = queue;
        _notifyAgentMessage = notifyAgentMessage;
        _scopes = scopes;
    }

    private readonly Queue _queue;
    private readonly INotifyAgentMessage _notifyAgentMessage;
    private readonly IServiceScopeFactory _scopes;

    public Task Handle(ApplicationStateChangedNotification notification, CancellationToken cancellationToken)
    {
        string? message = ApplicationStateToMessage(notification.NewState);
        // States mapped to null produce neither a queued message nor a send.
        if (message == null) 
            return Task.CompletedTask;

        var triggerMessageSending = _queue.Enqueue(message);
        if (triggerMessageSending)
        {
            TriggerMessageSending();
        }

        return Task.CompletedTask;
    }

    private void TriggerMessageSending()
    {
        // Not awaited, so the notification handler returns at once and the send runs in the
        // background.
        _scopes.SendAsync(new SendMessagesRequest(), CancellationToken.None).IgnoreResultAndExceptions();
    }

    /// <summary>
    /// Returns a message key per state. Any state not listed falls through to null and is dropped.
    /// </summary>
    private static string? ApplicationStateToMessage(ApplicationState state)
        => state switch
        {
            ApplicationState.NotLinkedWithLordatecId => null, // happens at startup
            ApplicationState.RestoreFailure => "AgentStateChange.RestoreFailure",
            ApplicationState.LowStorageSpace => "AgentStateChange.LowStorageSpace",
            ApplicationState.Running => "AgentStateChange.ConnectedAndRunning",
            ApplicationState.Outdated => null, // the linking process already triggers a status update
            ApplicationState.UploadFailure => "AgentStateChange.UploadFailure",
            ApplicationState.VistaSoftDataMismatch => "AgentStateChange.VistaSoftDataMismatch",
            ApplicationState.VistaSoftEncryptionDefect => "AgentStateChange.VistaSoftEncryptionDefect",
            ApplicationState.NoActiveSubscription => null, //any not-running state would quickly overwrite this message
            ApplicationState.VistaSoftMissing => "AgentStateChange.VistaSoftMissing",
            ApplicationState.VistaSoftVersionMismatch => "AgentStateChange.VistaSoftVersionMismatch",
            _ => null
        };

    public async Task Handle(SendMessagesRequest request, CancellationToken cancellationToken)
    {
        // The semaphore stays held from here until one of the release calls below.
        var messages = _queue.LockAndPeek();

        try
        {
            await _notifyAgentMessage.NotifyMessageAsync(messages, cancellationToken);
        }
        catch (Exception)
        {
            // The batch is kept, so the retry resends it together with anything queued in the
            // meantime.
            _queue.Unlock();
            // Not awaited, so the original exception still propagates immediately.
            RetryLater().IgnoreResult();
            throw;
        }

        // Reached only on success. It drops exactly the batch that was sent, because the lock was
        // held throughout.
        _queue.UnlockAndClear();
    } 

    private async Task RetryLater()
    {
        // No cancellation token is used, so the retry happens even if the failed send was
        // cancelled.
        await Task.Delay(TimeSpan.FromMinutes(1));
        TriggerMessageSending();
    }
}
