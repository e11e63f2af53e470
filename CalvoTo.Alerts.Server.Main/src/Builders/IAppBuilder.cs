using CalvoTo.Alerts.Server.Settings;

namespace CalvoTo.Alerts.Server.Main.Builders
{
    /// <summary>
    /// Application builder interface.
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Create the alert host builder.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <param name="applicationSettings">Application settings.</param>
        /// <returns>Host builder.</returns>
        IHostBuilder CreateHostBuilder(string[] args, ApplicationSettings applicationSettings);
    }
}
