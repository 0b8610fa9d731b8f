using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.Framework.Common.Logging;
using MediatR;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   An <see cref="IRequestHandler{TRequest,TResponse}"/> for any <see cref="RestoreStage"/>.
    /// </summary>
    /// <typeparam name="TStage">
    ///   The <see cref="RestoreStage"/> which is handled by this handler.
    /// </typeparam>
    /// <typeparam name="TRequest">
    ///   The request for the <typeparamref name="TStage"/> that is handled by this handler.
    /// </typeparam>
    public abstract class ExecuteRestoreStageHandler<TStage, TRequest>
        : IRequestHandler<TRequest, ExecuteRestoreStageRequest>
        where TStage : RestoreStage
        where TRequest : ExecuteRestoreStageRequest<TStage>
    {
        private readonly IRepository<ActiveRestore> _restores;
        private readonly IPublisher _publisher;
        private readonly ILogger _log;
        private ActiveRestore? _restore;

        /// <summary>
        ///   Creates a new <see cref="ExecuteRestoreStageHandler{TStage, TRequest}"/>.
        /// </summary>
        /// <param name="restores">
        ///   The document repository which contains the <see cref="ActiveRestore"/> which
        ///   must be upserted.
        /// </param>
        /// <param name="publisher">
        ///   The mediat which is used to publish notifications about completed restore stages.
        /// </param>
        /// <param name="log">
        ///   The logger used by the handler.
        /// </param>
        protected ExecuteRestoreStageHandler(IRepository<ActiveRestore> restores, IPublisher publisher, ILogger log)
        {
            _restores = restores;
            _publisher = publisher;
            _log = log;
        }


        /// <summary>
        ///   Loads the <see cref="ActiveRestore"/> document.
        /// </summary>
        /// <returns>
        ///   The <see cref="ActiveRestore"/> document.
        /// </returns>
        protected async Task<ActiveRestore> LoadActiveRestore()
        {
            // The document is cached for one handler instance, so changes a stage makes through
            // LoadActiveRestore are carried into the upsert below.
            if (_restore != null)
                return _restore;

            _restore = await _restores.GetAsync(ActiveRestore.DefaultId);
            Check.State(_restore != null, "activeRestore != null");
            return _restore;
        }


        /// <summary>
        ///   Run the restore stage represented by the request.
        /// </summary>
        /// <param name="request">
        ///   The <typeparamref name="TRequest"/> which must be processed.
        /// </param>
        /// <param name="cancellationToken">
        ///   A token which can be used for cancellation.
        /// </param>
        /// <returns>
        ///   A <see cref="Task"/> which will be completed as soon as the restore
        ///   stage was processed.
        /// </returns>
        protected abstract Task<RestoreError?> PerformStage(TRequest request, CancellationToken cancellationToken);


        /// <inheritdoc />
        public async Task<ExecuteRestoreStageRequest?> Handle(TRequest request, CancellationToken cancellationToken)
        {
            // A request that was canceled before it started throws and leaves the stage untouched.
            cancellationToken.ThrowIfCancellationRequested();

            RestoreError? error;

            try
            {
                error = await PerformStage(request, cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Cancellation is not recorded as a stage error; the stage stays NotCompleted and
                // is run again when the restore resumes.
                throw;
            }
            catch (HttpRequestException httpError)
            {
                error = new HttpError(httpError);
            }
            catch (Exception ex)
            {
                error = new InternalError(ex);
            }

            if (error != null)
            {
                _log.WarnFormat("Error while processing stage: {0}", ObjectDetails.For(error));
            }

            var restore = await LoadActiveRestore();
            // This is captured before the new result is applied, so the notification reports only
            // errors from earlier stages.
            var restoreHadError = restore.HasError;
            // The match is by stage ID because a rollback list can hold more than one stage of the
            // same type.
            var stage = restore.Stages.OfType<TStage>().Single(s => s.Id == request.StageId);

            if (error == null)
                stage.Complete();
            else
                stage.SetError(error);

            // The upsert must happen before we publish, or LiteDb might throw exceptions
            await _restores.UpsertAsync(restore);

            // CancellationToken.None makes sure the status change is always published, even when
            // the restore is being canceled.
            await _publisher.Publish(new RestoreStatusChangedNotification { Status = RestoreStatus.From(restore), HadErrors = restoreHadError }, CancellationToken.None);

            if (!restore.IsFinished)
            {
                // The next request is returned rather than sent, so RestoreProcess drives the
                // loop.
                return restore.CreateRequest();
            }

            return null;
        }
    }


    /// <summary>
    ///   An <see cref="IRequestHandler"/> for any <see cref="RestoreStage"/> which
    ///   doesn't require additional data besides the <see cref="ExecuteRestoreStageRequest.StageId"/>.
    /// </summary>
    /// <typeparam name="TStage">
    ///   The <see cref="RestoreStage"/> which is handled by this handler.
    /// </typeparam>
    public abstract class ExecuteRestoreStageHandler<TStage>
        : ExecuteRestoreStageHandler<TStage, ExecuteRestoreStageRequest<TStage>>
        where TStage : RestoreStage
    {
        /// <inheritdoc />
        protected ExecuteRestoreStageHandler(IRepository<ActiveRestore> restores, IPublisher publisher, ILogger log)
            : base(restores, publisher, log)
        {
        }
    }
}
