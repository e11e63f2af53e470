using CalvoTo.Alerts.Server.Settings;
using Serilog;

namespace CalvoTo.Alerts.Server.Main.Builders
{
    /// <summary>
    /// Windows service builder.
    /// </summary>
    public class WindowsServiceBuilder : IAppBuilder
    {
        /// <summary>
        /// Service name.
        /// </summary>
        private const string ServiceName = "DRARIVEL Alerts Service";

        /// <summary>
        /// Create the alert host builder.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <param name="applicationSettings">Application settings.</param>
        /// <returns>Host builder.</returns>
        public IHostBuilder CreateHostBuilder(string[] args, ApplicationSettings applicationSettings)
        {
            // The service name is applied only when the process actually runs as a Windows
            // service.
            var builder = Host.CreateDefaultBuilder(args)
              .UseSerilog()
              .UseWindowsService(options => options.ServiceName = ServiceName)
              .ConfigureServices(servicesConfig =>
              {
                  // AlertsService is registered only here, so its start and stop messages appear
                  // only in service mode.
                  servicesConfig.AddHostedService<AlertsService>();
              })
              .ConfigureWebHostDefaults(webBuilder =>
              {
                  // A service's working directory is the system folder, so the content root is the
                  // program's own folder. Static files are served from there.
                  webBuilder
                      .UseUrls(applicationSettings.ServiceSettings.ServiceUrl)
                      .UseContentRoot(AppContext.BaseDirectory)
                      .UseStartup(context => new Startup(applicationSettings));
              });

            return builder;
        }
    }
}
