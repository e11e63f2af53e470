/*
 * Installs a patch executable under a process-wide lock. It checks the file's signature, then asks
 * the mediator's IPatchInstallationComponent to validate the file against the upgrade code, then
 * runs the installer silently and maps its exit code to a PatchInstallationResult. WakeUp stores
 * the mediator that InstallPatch later uses, so it must be called before any installation. Two
 * timestamped log files, one for the executable and one for MSI, are written into the logs folder,
 * which is created first if it is absent.
 */
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Core.Interfaces.PatchInstallationFrontEnd;
using Drarivel.Updates.Client.Domain.Parameters;
using Drarivel.Updates.Client.Domain.PatchInstallation;
using Drarivel.Updates.Client.Logger;
using Drarivel.Updates.Client.PatchValidation;
using System.Diagnostics;

namespace Drarivel.Updates.Client.Nodes.InstallPatch;

public class InstallPatchComponent : IInstallPatchComponent, IMediatorComponent
{
    /// <summary>
    /// Mediator set by WakeUp; it stays null until then.
    /// </summary>
    private IMediator provider;
    /// <summary>
    /// Interval for each wait on the installer process; a progress line is logged each time it
    /// passes without the process exiting.
    /// </summary>
    private const int WaitingStepMilliseconds = 5000;
    /// <summary>
    /// Static, so installations are serialized across every instance in the process, not just
    /// within this one.
    /// </summary>
    private static object _lockObject = new object();

    public InstallPatchComponent()
    {
    }

    public PatchInstallationResult InstallPatch(string version,
                                                Guid upgradeCode,
                                                string installerPath,
                                                string logsFolder)
    {

        Log.Info("Waiting for lock object to prevent conflicts.");
        if (!Directory.Exists(logsFolder))
        {
            Directory.CreateDirectory(logsFolder);
        }

        lock (_lockObject)
        {
            var stopWatch = new Stopwatch();

            // The signature check comes first; a failing file returns FileSignatureIsNotValid
            // before the patch contents are examined or any process is created.
            var isFileTamper = !PatchValidator.ValidateFileSignature(installerPath);

            if (isFileTamper)
            {
                Log.Info("The patch file is invalid, please take a look to the signature.");
                return new PatchInstallationResult

                    {
                        InstallationError = PatchInstallationError.FileSignatureIsNotValid
                    };
            }

            // Second gate: any result other than NONE returns PatchFileNotValid, and no process is
            // run.
            var validationResult = provider.Get<IPatchInstallationComponent>()
                                                .ValidatePatchFile(installerPath, upgradeCode);

            if (validationResult != PatchValidationError.NONE)
            {
                Log.Info($"The patch file is invalid, either is not a patch executable or it has a wrong version [{validationResult}].");
                return new PatchInstallationResult

                    {
                        InstallationError = PatchInstallationError.PatchFileNotValid
                    };
            }

            Log.Info($"Ready to install: {version} {installerPath} {logsFolder}");

            var patchExecutableLogFileName = PrepareLogFileName(logsFolder, "Patch-EXE");

            var patchMSILogFileName = PrepareLogFileName(logsFolder, "Patch-MSI");

            InstallshieldInstallation installation = new InstallshieldInstallation(installerPath);

            // Produces, in order: /clone_wait /s /v"/qn" /v"REINSTALLMODE=e" /v"REINSTALL=ALL"
            // /v"REBOOT=ReallySuppress", then the debuglog switch, then /v"/l*v \"<msi log>\"",
            // where AddMSIArgument escaped the inner quotes.
            Process installationProcess = installation.AddArgument("/clone_wait")
                                                      .AddArgument("/s")
                                                      .AddMSIArgument("/qn")
                                                      .AddReinstallModeArgument(ReinstallOptionCodes.e)
                                                      .AddMSIArgument("REINSTALL=ALL")
                                                      .AddMSIArgument("REBOOT=ReallySuppress")
                                                      .AddArgument("/debuglog\"" + patchExecutableLogFileName + "\"")
                                                      .AddMSIArgument("/l*v \"" + patchMSILogFileName + "\"")
                                                      .BuildProcess();

            // The process is disposed on every path out of this block, including both returns.
            using (installationProcess)
            {
                Log.Info("Starting patch process and waiting for result.");
                installationProcess.Start();
                stopWatch.Start();

                // WaitForExit returns false on timeout, so this loops until the installer exits
                // and logs the elapsed seconds about every five seconds.
                while (!installationProcess.WaitForExit(WaitingStepMilliseconds))
                {
                    Log.Info($"Waiting for process to finish, elapsed seconds: {stopWatch.Elapsed.TotalSeconds}.");
                }

                Log.Info($"Patch process exited with code {installationProcess.ExitCode} after approximatelly {stopWatch.Elapsed.TotalSeconds} seconds.");


                // Zero means success and carries no InstallationError; any other code sets
                // InstallationWentWrong alongside the code.
                if (installationProcess.ExitCode == 0)
                {
                    return new PatchInstallationResult
                                                            {
                                                                ExitCode = installationProcess.ExitCode
                                                            };
                }
                return new PatchInstallationResult
                {
                    ExitCode = installationProcess.ExitCode,
                    InstallationError = PatchInstallationError.InstallationWentWrong
                };
            }
        }
    }

    public void Shutdown()
    {
    }

    public void WakeUp(IMediator provider, SystemParameters configuration)
    {
        this.provider = provider;
    }

    private string PrepareLogFileName(string targetFolder, string prefix)
    {
        // Uses the local clock; the name is the prefix, a space, the formatted time and .log,
        // placed inside targetFolder.
        var formattedDate = DateTime.Now.ToString("yyyy-dd-M HH-mm-ss");
        return Path.Combine(targetFolder, prefix + " " + formattedDate + ".log");
    }

    public bool PingInstallationContainer()
    {
        return true;
    }

    public void AllComponentsHaveWakenUp()
    {
        //do nothing
    }
}
