/*
 * Runs an endless polling loop. Each pass fetches settings and decides whether a full or delta
 * product sync is due. When one is due, it validates the backend, refreshes categories and loads
 * BigCommerce channels and channel assignments. It then hands all of these to a ProductsService
 * that performs the sync. Last-sync timestamps live in one RuntimeVariables instance, loaded
 * before the loop and saved after each sync. When nothing is due it logs when the next sync is
 * expected and waits ten seconds, and any failure is logged and followed by the same wait.
 */
using IO.Swagger.Api;
using Microsoft.Extensions.Logging;
using Renraro.ShopifyConnector.Model;
using Renraro.ShopifyConnector.Backend;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Renraro.ShopifyConnector.BigCommerce;

namespace Renraro.ShopifyConnector.Services
{
    /// <summary>
    /// <see cref="ConnectorWorkerService"/>
    /// </summary>
    public class ConnectorWorkerService : IConnectorWorkerService, IBackgroundWorker
    {
        #region Injected services

        private readonly IRenraroApiClient _renraroApiClient;
        private readonly IBigCommerceApiClient _bigCommerceApiClient;
        private readonly ILogger<ConnectorWorkerService> _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorWorkerService"/> class.
        /// </summary>
        /// <param name="renraroApiClient">Renraro Backend Api Client.</param>
        /// <param name="bigCommerceApiClient">Big Commerce Api Client.</param>
        /// <param name="logger">Logger.</param>
        public ConnectorWorkerService(
            IRenraroApiClient renraroApiClient,
            IBigCommerceApiClient bigCommerceApiClient,
            ILogger<ConnectorWorkerService> logger)
        {
            this._renraroApiClient = renraroApiClient;
            this._bigCommerceApiClient = bigCommerceApiClient;
            this._logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the service business logic.
        /// </summary>
        /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
        public async Task DoWork(CancellationToken cancellationToken)
        {
            // Loaded once before the loop. The same instance is changed after each sync and passed
            // to ProductsService, so its timestamps are the only schedule state carried between
            // passes.
            RuntimeVariables runtimeVariables = RuntimeVariables.GetRuntimeVariables();

            // There is no exit condition. The method ends only when an exception escapes, for
            // example when the delay inside the catch block throws after the token is cancelled.
            while (true)
            {
                try
                {
                    // Settings are re-read on every pass, so changed frequencies take effect on
                    // the next pass.
                    var settings = await this._renraroApiClient.GetSettings();

                    DateTimeOffset dateTimeNow = DateTimeOffset.UtcNow;

                    // A frequency of zero or less turns the next time into MaxValue, which is
                    // never due. Example: frequency 60 with LastFullSync at 10:00 gives 11:00,
                    // which is due on the first pass after 11:00.
                    DateTimeOffset nextFullSyncDateTime = settings.FullSyncFrequencyInMin <= 0
                        ? DateTimeOffset.MaxValue
                        : runtimeVariables.LastFullSync.AddMinutes(settings.FullSyncFrequencyInMin);

                    DateTimeOffset nextDeltaSyncDateTime = settings.DeltaSyncFrequencyInMin <= 0
                      ? DateTimeOffset.MaxValue
                      : runtimeVariables.LastDeltaSync.AddMinutes(settings.DeltaSyncFrequencyInMin);

                    // The comparison is strict, so a sync whose scheduled instant equals now waits
                    // for the next pass.
                    bool doFullSync = nextFullSyncDateTime < dateTimeNow;
                    bool doDeltaSync = nextDeltaSyncDateTime < dateTimeNow;

                    if (doFullSync || doDeltaSync)
                    {
                        this._logger.LogDebug("Get all Channels and ChannelAssignments from BigCommerce");

                        // Validate table setup
                        await this._renraroApiClient.ValidateEc();

                        // Both requests are started but not awaited yet, so they run while
                        // categories are updated and are awaited after that.
                        var allChannels = this._bigCommerceApiClient.ChannelsApi.ListChannelsAsync("");
                        var allChannelsAssignments = this._bigCommerceApiClient.ChannelAssignmentsApi.GetProductsChannelAssignmentsAsync("");

                        var categoriesService =
                            new CategoriesService(
                                this._renraroApiClient,
                                this._bigCommerceApiClient,
                                settings,
                                this._logger,
                                cancellationToken);

                        // Categories are updated first because ProductsService receives the
                        // resulting list as input.
                        IEnumerable<EcCategory> categories = await categoriesService.UpdateAndGetCategoriesAsync();
                        var bigCommerceChannels = await allChannels;
                        var bigCommerceChannelAssignments = await allChannelsAssignments;

                        ProductsService productsService = new ProductsService(
                            bigCommerceChannels.Data,
                            categories,
                            bigCommerceChannelAssignments.Data,
                            settings,
                            this._renraroApiClient,
                            this._bigCommerceApiClient,
                            this._logger,
                            runtimeVariables,
                            cancellationToken);

                        // When both syncs are due, only the full sync runs and only LastFullSync
                        // moves. Delta stays due, so the next pass, which starts with no delay,
                        // runs the delta sync.
                        if (doFullSync)
                        {
                            await productsService.SyncFullProducts();
                            // The time is taken after the sync completes, so the interval counts
                            // from its end. If the sync throws, nothing is updated and the sync is
                            // due again after the error delay.
                            runtimeVariables.LastFullSync = DateTimeOffset.UtcNow;
                        }
                        else if (doDeltaSync)
                        {
                            await productsService.SyncDeltaProducts();
                            runtimeVariables.LastDeltaSync = DateTimeOffset.UtcNow;
                        }

                        // Save current runtimevariables for next run
                        runtimeVariables.Save();
                    }
                    else
                    {
                        // Both MaxValue times fail the due checks, so disabled syncing lands here
                        // and logs this on every pass.
                        if (settings.FullSyncFrequencyInMin <= 0 && settings.DeltaSyncFrequencyInMin <= 0)
                        {
                            this._logger.LogInformation("The settings DeltaSyncFrequencyInMin and FullSyncFrequencyInMin are both 0 and therefore the synchronization are disabled");
                        }
                        else if (nextFullSyncDateTime < nextDeltaSyncDateTime)
                        {
                            // Only the earlier of the two times is reported. A disabled sync's
                            // MaxValue never wins, and equal times fall through to the delta
                            // message.
                            this._logger.LogInformation($"The next full synchronization will start in {(nextFullSyncDateTime - dateTimeNow).TotalMinutes.ToString("N2")} minuts at {nextFullSyncDateTime}");
                        }
                        else
                        {
                            this._logger.LogInformation($"The next delta synchronization will start in {(nextDeltaSyncDateTime - dateTimeNow).TotalMinutes.ToString("N2")} minuts at {nextDeltaSyncDateTime}");
                        }

                        // The wait happens only when nothing ran, so after a sync the loop
                        // re-checks at once. If the token is cancelled here, the thrown exception
                        // goes to the catch block below.
                        await Task.Delay(10000, cancellationToken);
                    }
                }
                catch (Exception exception)
                {
                    // Catching every exception keeps the loop running across backend or API
                    // failures.
                    this._logger.LogError(exception, exception.Message);

                    await Task.Delay(10000, cancellationToken);
                }
            }
        }

        #endregion
    }
}
