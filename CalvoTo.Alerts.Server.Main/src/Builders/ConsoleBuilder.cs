using CalvoTo.Alerts.Server.Settings;
using Serilog;

namespace CalvoTo.Alerts.Server.Main.Builders
{
    /// <summary>
    /// Service console builder.
    /// </summary>
    public class ConsoleBuilder : IAppBuilder
    {
        /// <summary>
        /// Create the alert host builder.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <param name="applicationSettings">Application settings.</param>
        /// <returns>Host builder.</returns>
        public IHostBuilder CreateHostBuilder(string[] args, ApplicationSettings applicationSettings)
        {
            // UseSerilog with no arguments uses the static logger set in Main.
            var builder = Host.CreateDefaultBuilder(args)
              .UseSerilog()
              .ConfigureWebHostDefaults(webBuilder =>
              {
                  // Static files resolve from the working directory, not the executable folder.
                  // Startup receives the already-loaded settings instead of reading configuration
                  // again.
                  webBuilder
                      .UseUrls(applicationSettings.ServiceSettings.ServiceUrl)
                      .UseContentRoot(Directory.GetCurrentDirectory())
                      .UseStartup(context => new Startup(applicationSettings));
              });

            return builder;
        }
    }
}
