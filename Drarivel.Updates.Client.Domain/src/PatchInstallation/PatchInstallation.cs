namespace Drarivel.Updates.Client.Domain.PatchInstallation
{
    /// <summary>
    /// The outcome of installing a patch: the installer's exit code and what went wrong, if
    /// anything.
    /// </summary>
    public class PatchInstallationResult
    {
        public int ExitCode { get; set; }
        public PatchInstallationError InstallationError { get; set; }
    }

    public enum PatchInstallationError
    {
        None,
        FileSignatureIsNotValid,
        PatchFileNotValid,
        InstallationWentWrong
    }

    /// <summary>
    /// The outcome of validating a patch file. NONE and Success are the same value.
    /// </summary>
    public enum PatchValidationError
    {
        NONE = 0,
        Success = NONE,
        ExtractionFailed,
        InvalidMspFile,
        InvalidXmlInformation,
        WrongUpgradeCode
    }
}
