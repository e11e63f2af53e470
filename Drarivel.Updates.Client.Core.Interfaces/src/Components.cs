/*
 * Declares the interfaces that NodesMediator uses as keys, both for registrations and for created
 * components. When a component runs in another host, calls on its interface go through a dispatch
 * proxy. Most of these interfaces are empty; only reporting, patch installation and patch
 * validation declare methods here.
 */
using Drarivel.Updates.Client.Domain.PatchInstallation;
using Drarivel.Updates.Client.Domain.Reporting;

namespace Drarivel.Updates.Client.Core.Interfaces
{
    public interface IPatchProcessComponent
    {
    }

    public interface IReportingComponent
    {
        void ReportInstallation(InstallationReport report, int timeoutMilliSeconds);
    }

    public interface IUserInteractionComponent
    {
    }

    public interface ICurrentInstallationComponent
    {
    }

    public interface IPatchesProviderComponent
    {
    }

    public interface ICloudRetrieverComponent
    {
    }

    public interface IInstallPatchComponent
    {
        PatchInstallationResult InstallPatch(string version, Guid upgradeCode, string installerPath, string logsFolder);
        bool PingInstallationContainer();
    }
}

namespace Drarivel.Updates.Client.Core.Interfaces.PatchInstallationFrontEnd
{
    public interface IPatchInstallationComponent
    {
        /// <summary>
        /// PatchValidationError.Success has the same value as NONE, so a zero result means the file
        /// passed.
        /// </summary>
        PatchValidationError ValidatePatchFile(string patchFile, Guid upgradeCode);
    }
}
