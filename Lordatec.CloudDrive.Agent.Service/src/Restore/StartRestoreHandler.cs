/*
 * Starts a restore from a request that carries the target path. It refuses to start if an active
 * restore document with the fixed id "1" exists. Otherwise it stores a new initial document and
 * publishes a started notification. Starting the RestoreProcess is deferred until the unit of work
 * commits.
 */
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;

using MediatR;

using Lordatec.CloudDrive.Agent.Service.Restore.Processor;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class StartRestoreHandler : IRequestHandler<StartRestoreRequest>
{
	private readonly RestoreProcess _restoreProcess;
	private readonly IRepository<ActiveRestore> _activeRestores;
	private readonly IPublisher _publisher;
	private readonly IExecuteOnCommit _callbacks;

	public StartRestoreHandler(
		IRepository<ActiveRestore> activeRestores,
		IPublisher publisher,
		IExecuteOnCommit callbacks,
		RestoreProcess restoreProcess)
	{
		_restoreProcess = restoreProcess;
		_activeRestores = activeRestores;
		_publisher = publisher;
		_callbacks = callbacks;
	}

	public async Task Handle(StartRestoreRequest request, CancellationToken cancellationToken)
	{
		// The single fixed id allows at most one active restore. Check.State throws when one is
		// already stored.
		var restore = await _activeRestores.GetAsync("1");
		Check.State(restore == null, "Restore is already running");

		restore = ActiveRestore.CreateInitial(request.TargetPath);
		await _activeRestores.UpsertAsync(restore);

		await _publisher.Publish(new RestoreStartedNotification(RestoreStatus.From(restore)), cancellationToken);

		// The request is built now and captured by the closure. The process itself starts only in
		// the commit callback, after the upsert has been committed.
		var initialRequest = restore.CreateRequest();
		_callbacks.OnCommit(() => _restoreProcess.Start(initialRequest, false));
	}
}
