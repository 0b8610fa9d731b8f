/*
 * Watches HTTP responses for 403 Forbidden and, on one, reruns the update check and stores its
 * outcome. CreateDelegatingHandler wraps a message handler in the nested DelegatingHandler, which
 * calls TriggerAutoUpdate. TriggerAutoUpdate lets one run through at a time and passes a Request
 * to _scopes.SendAsync. Handler then asks AutoUpdater for a check, writes the result to LinkStatus
 * and, when outdated, schedules a retry and publishes AgentOutdatedNotification.
 */
using System.Net;
using System.Runtime.CompilerServices;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    public sealed class AgentOutdatedChecker
    {
        public sealed class Request : IRequest
        {
        }
        
        public sealed class Handler : IRequestHandler<Request>
        {
            private readonly AutoUpdater _autoUpdater;
            private readonly IRepository<LinkStatus> _linkStatus;
            private readonly IPublisher _publisher;

            public Handler(AutoUpdater autoUpdater, IRepository<LinkStatus> linkStatus, IPublisher publisher)
            {
                _autoUpdater = autoUpdater;
                _linkStatus = linkStatus;
                _publisher = publisher;
            }

            /// <summary>
            /// A null result means auto update is disabled, and then nothing is written, scheduled
            /// or published. Otherwise the check may also download and run an installer.
            /// </summary>
            public async Task Handle(Request request, CancellationToken cancellationToken)
            {
                var result = await _autoUpdater.PerformUpdateCheckOnOutdated();
                if (result != null)
                {
                    // The link status is a single document under the fixed key "1". When none
                    // exists, a new one is created, so the upsert adds it.
                    var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();
                    if (result.IsOutdated)
                    {
                        linkStatus.Outdated = true;
                        // VersionInfo can be null even when outdated, for example after a failed
                        // check, and then both required-version fields are cleared.
                        linkStatus.RequiredAgentVersion = result.VersionInfo?.Version;
                        linkStatus.RequiredAgentDownloadUri = result.VersionInfo?.DownloadUri;
                    }
                    else
                    {
                        linkStatus.Outdated = false;
                        linkStatus.RequiredAgentVersion = null;
                        linkStatus.RequiredAgentDownloadUri = null;
                    }

                    await _linkStatus.UpsertAsync(linkStatus);
                
                    // Retry a check if outdated in an hour
                    if (result.IsOutdated)
                    {
                        _autoUpdater.ScheduleUpdateRetry();
                        await _publisher.Publish(new AgentOutdatedNotification(), cancellationToken);
                    }
                }
            }
        }

        private readonly IServiceScopeFactory _scopes;
        private readonly object _lock;
        private int _updateRunning;
        /// <summary>
        /// Maps each inner handler to its wrapper, so repeated calls with one inner handler return
        /// the same wrapper.
        /// </summary>
        private readonly ConditionalWeakTable<HttpMessageHandler, HttpMessageHandler> _handlerCache;

        public AgentOutdatedChecker(IServiceScopeFactory scopes, ILogger<AgentOutdatedChecker> log)
        {
            _scopes = scopes;
            Log = log;
            _lock = new();
            _handlerCache = new();
        }
        private ILogger<AgentOutdatedChecker> Log { get; }


        /// <summary>
        /// The lock makes the lookup and the insert one step, so callers racing on one inner
        /// handler get the same wrapper.
        /// </summary>
        public HttpMessageHandler CreateDelegatingHandler(HttpMessageHandler handler)
        {
            lock (_lock)
            {
                if(_handlerCache.TryGetValue(handler, out var cachedHandler))
                    return cachedHandler;
                
                var newHandler = new DelegatingHandler(this) { InnerHandler = handler };
                _handlerCache.AddOrUpdate(handler, newHandler);
                return newHandler;
            }
        }

        /// <summary>
        /// Callers don't await this method, so exceptions are caught here.
        /// </summary>
        private async void TriggerAutoUpdate()
        {
            // Atomically sets the flag from 0 to 1. If it was already 1, a run is in progress and
            // this trigger is dropped, not queued.
            if (Interlocked.CompareExchange(ref _updateRunning, 1, 0) != 0)
                return;
            try
            {
                await _scopes.SendAsync(new Request(), CancellationToken.None);
            }
            catch (Exception e)
            {
                Log.Error($"Failed while performing auto update.", e);
            }
            finally
            {
                // Reset in finally so that a failed run still lets a later 403 start a new one.
                Interlocked.Exchange(ref _updateRunning, 0);
            }
        }

        

        private sealed class DelegatingHandler : System.Net.Http.DelegatingHandler
        {
            private readonly AgentOutdatedChecker _parent;

            public DelegatingHandler(AgentOutdatedChecker parent)
            {
                _parent = parent;
            }
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

                // The response is returned unchanged, and the update run is started without being
                // awaited.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    _parent.TriggerAutoUpdate();
                }

                return response;
            }
        }
    }
}
