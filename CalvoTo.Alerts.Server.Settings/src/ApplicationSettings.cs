/*
 * Plain settings classes filled by SettingsHelper, which reads each nested class from the
 * configuration section named after its type name, not after the property name.
 */
namespace CalvoTo.Alerts.Server.Settings
{
    public class ApplicationSettings
    {
        public ConnectionStrings ConnectionStrings { get; set; }
        public ServiceSettings ServiceSettings { get; set; }
    }

    public class ConnectionStrings
    {
        public string AlertsConnectionString { get; set; }
    }

    public class ServiceSettings
    {
        public bool ConsoleMode { get; set; }
        public string ServiceUrl { get; set; }
        public bool ForceSwagger { get; set; }
        public bool HostMode { get; set; }
    }
}
