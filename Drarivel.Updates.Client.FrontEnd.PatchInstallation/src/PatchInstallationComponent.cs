/*
 * Serves patch validation as a component. It passes the path and upgrade code straight to
 * PatchValidator and returns its result unchanged, so a result equal to Success (NONE) means a
 * valid file.
 */
using Drarivel.Updates.Client.Core.Interfaces.PatchInstallationFrontEnd;
using Drarivel.Updates.Client.Domain.PatchInstallation;
using Drarivel.Updates.Client.PatchValidation;

namespace Drarivel.Updates.Client.FrontEnd.PatchInstallation
{
    /// <summary>
    /// Validates patch files for the installation engine.
    /// </summary>
    public class PatchInstallationComponent : IPatchInstallationComponent
    {
        public PatchValidationError ValidatePatchFile(string patchFile, Guid upgradeCode)
        {
            return PatchValidator.ValidatePatchFile(patchFile, upgradeCode);
        }
    }
}
