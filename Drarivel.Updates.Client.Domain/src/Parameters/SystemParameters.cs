/*
 * Groups the settings that NodesMediator.WakeUp hands unchanged to the WakeUp of every created
 * component. Each area of the updates client has its own settings object.
 */
namespace Drarivel.Updates.Client.Domain.Parameters
{
    /// <summary>
    /// Everything the components are woken up with.
    /// </summary>
    public class SystemParameters
    {
        public HostParameters Host { get; set; }
        public CurrentInstallationParameters CurrentInstallation { get; set; }
        public PatchesProviderParameters PatchesProvider { get; set; }
        public UserInteractionParameters UserInteraction { get; set; }
        public CloudParameters Cloud { get; set; }
    }

    public class HostParameters
    {
        /// <summary>
        /// This drives NodesMediator: Initialize starts the IPC server only for Process and Service
        /// hosts. IsInProcess loads Engine-registered components in-process in every host but Core.
        /// </summary>
        public HostType Host { get; set; }
        /// <summary>
        /// Passed, with the host kind, to the IPC server's Start in Process and Service hosts;
        /// other hosts do not use it in the mediator.
        /// </summary>
        public string TrustedUsersGroup { get; set; }
    }

    public class CurrentInstallationParameters
    {
        public Guid InstallationProductCode { get; set; }
        public Guid InstallationUpgradeCode { get; set; }
        public string InstallationSubFolder { get; set; }
        public Dictionary<string, string> AdditionalRegistryKeys { get; set; }
    }

    public class PatchesProviderParameters
    {
    }

    public class UserInteractionParameters
    {
        public string ApplicationName { get; set; }
        public string MainWindowTitle { get; set; }
    }

    public class CloudParameters
    {
        public string RestApiHost { get; set; }
        public string ApplicationName { get; set; }
        public int CheckForUpdatesInMinutes { get; set; }
    }
}
