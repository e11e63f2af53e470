using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.Main
{
    /// <summary>
    /// Service to wrap Alerts Messages.
    /// </summary>
    public class AlertsService : BackgroundService
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger<AlertsService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertsService"/> class.
        /// </summary>
        /// <param name="logger">The instance of logger.</param>
        public AlertsService(ILogger<AlertsService> logger)
        {
            this.logger = logger;
        }

        /// <inheritdoc/>
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            this.logger.LogInformation("*** Starting DRARIVEL Alerts service ***");
            // The base call starts ExecuteAsync in the background, so its task must be returned
            // for the host to observe startup.
            return base.StartAsync(cancellationToken);
        }

        /// <inheritdoc/>
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            this.logger.LogInformation("*** Stopping DRARIVEL Alerts service ***");
            await base.StopAsync(cancellationToken);
        }

        /// <inheritdoc/>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // This loop does no work; it only keeps the service alive so its start and stop
            // messages mark the service lifetime.
            while (!stoppingToken.IsCancellationRequested)
            {
                // Passing the token ends the wait as soon as stop is requested, rather than after
                // the full 10 seconds.
                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
            }
        }
    }
}
