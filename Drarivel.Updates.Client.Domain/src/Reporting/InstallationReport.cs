/*
 * Holds one installation's report as plain settable properties; ExitCode and InstallationError
 * have the same names and types as those in PatchInstallationResult.
 */
using Drarivel.Updates.Client.Domain.PatchInstallation;

namespace Drarivel.Updates.Client.Domain.Reporting
{
    /// <summary>
    /// What the cloud is told about one installation.
    /// </summary>
    public class InstallationReport
    {
        public string ApplicationName { get; set; }
        public Guid InstallationUpgradeCode { get; set; }
        public string Version { get; set; }
        public int ExitCode { get; set; }
        public PatchInstallationError InstallationError { get; set; }
        /// <summary>
        /// A plain DateTime, so whether it is local or UTC depends on the caller.
        /// </summary>
        public DateTime InstalledOn { get; set; }
    }
}
