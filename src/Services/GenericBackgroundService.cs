/*
 * Hosts any IBackgroundWorker as a hosted BackgroundService. On start it opens a
 * dependency-injection scope, resolves the worker from that scope and awaits the worker's DoWork
 * with the host's stopping token.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Renraro.ShopifyConnector.Services
{
    public class GenericBackgroundService<TBackgroundWorker> : BackgroundService where TBackgroundWorker : IBackgroundWorker
    {
        private readonly IServiceProvider _services;

        public GenericBackgroundService(IServiceProvider services)
        {
            _services = services;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await DoWork(stoppingToken);
        }

        /// <summary>
        /// This override only delegates to the base, which signals the stopping token and waits for
        /// ExecuteAsync to finish.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            return base.StopAsync(cancellationToken);
        }

        private async Task DoWork(CancellationToken stoppingToken)
        {
            // The scope, and any scoped services the worker depends on, is disposed only after the
            // worker's DoWork returns or throws.
            using (var scope = _services.CreateScope())
            {
                var scopedProcessingService = scope.ServiceProvider.GetRequiredService<TBackgroundWorker>();

                await scopedProcessingService.DoWork(stoppingToken);
            }
        }
    }
}
