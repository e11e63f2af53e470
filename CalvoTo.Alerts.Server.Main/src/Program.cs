/*
 * Loads settings from appsettings.json, environment variables and command-line arguments, sets the
 * global Serilog logger, then builds and runs a console or Windows-service host as ConsoleMode
 * picks.
 */
namespace CalvoTo.Alerts.Server.Main;

using CalvoTo.Alerts.Server.Main.Builders;
using CalvoTo.Alerts.Server.Settings;
using Microsoft.Extensions.Configuration;
using Serilog;

public class Program
{
    public static async Task Main(string[] args)
    {
        // Later sources override earlier ones, so command-line arguments win.
        var configurationBuilder = new ConfigurationBuilder()
            .AddJsonFile(path: "appsettings.json")
            .AddEnvironmentVariables()
            .AddCommandLine(args);

        IConfiguration configuration = configurationBuilder.Build();

        // Serilog configuration
        ApplicationSettings applicationSettings = SettingsHelper.LoadConfiguration<ApplicationSettings>(configuration);

        // Set before the host is built, since both builders' UseSerilog calls log through
        // Log.Logger.
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .CreateLogger();

        Log.Information("Initializing DRARIVEL Alerts Server");

        IAppBuilder builder;
        // Only the service builder registers AlertsService.
        if (applicationSettings.ServiceSettings.ConsoleMode)
        {
            builder = new ConsoleBuilder();
            Log.Information("Starting application in Console mode.");
        }
        else
        {
            builder = new WindowsServiceBuilder();
            Log.Information("Starting application in Service mode.");
        }

        var app = builder.CreateHostBuilder(args, applicationSettings).Build();

        await app.RunAsync();
    }
}
