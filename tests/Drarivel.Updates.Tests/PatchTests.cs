/*
 * Tests the patch installation path end to end: the component the mediator returns installs,
 * validates and reports on patch files that Setup.Patch copies into a fresh folder, with their
 * behaviour chosen through environment variables. Setup.Mount rebuilds the shared static mediator
 * for one host type, so it must run before NodesMediator.Instance.Get. Each Setup.Patch call
 * overwrites the previous patch settings, so a patch is used right after it is made. A Core host
 * gets a remote component that reaches the Engine host's real component over a named pipe. The
 * last test checks how installer command lines are built.
 */
using System.Reflection;
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.PatchInstallation;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Client.Nodes.InstallPatch;
using Drarivel.Updates.Client.PatchValidation;
using Drarivel.Updates.Ipc.gRPC.Client;
using Drarivel.Updates.Ipc.gRPC.Server;
using GrpcDotNetNamedPipes;

namespace Drarivel.Updates.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// The "B" format wraps the GUID in braces, giving "{6F1C2F43-4D36-4B8E-9D7A-1F0A8F3C5E21}"
        /// once uppercased; this is the upgrade code a matching patch carries.
        /// </summary>
        private static readonly string RightCode = Setup.UpgradeCode.ToString("B").ToUpperInvariant();

        /// <summary>
        /// Version "2.1" and Setup.UpgradeCode are fixed, so only the patch file and the log folder
        /// vary between calls.
        /// </summary>
        private static PatchInstallationResult Install(IInstallPatchComponent installer, string patch, string logs) =>
            installer.InstallPatch("2.1", Setup.UpgradeCode, patch, logs);

        [Fact]
        public void APatchForTheInstallationIsInstalledWithItsTwoLogs()
        {
            Setup.Mount(HostType.Engine);
            // The "logs" folder does not exist yet, so the installation has to create it before
            // writing the two logs checked below.
            var logs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");

            var result = Install(NodesMediator.Instance.Get<IInstallPatchComponent>(), Setup.Patch(RightCode), logs);

            Assert.Equal(0, result.ExitCode);
            Assert.Equal(PatchInstallationError.None, result.InstallationError);
            // Sorting by name puts the EXE log before the MSI log, so the two StartsWith checks do
            // not depend on the order the file system returns.
            var files = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(f => f).ToList();
            Assert.Equal(2, files.Count);
            Assert.StartsWith("Patch-EXE ", files[0]);
            Assert.StartsWith("Patch-MSI ", files[1]);
            var arguments = File.ReadAllText(Directory.GetFiles(logs)[0]);
            Assert.Contains("/clone_wait /s /v/qn /vREINSTALLMODE=e /vREINSTALL=ALL /vREBOOT=ReallySuppress /debuglog", arguments);
        }

        [Fact]
        public void AWrongPatchAnUnsignedFileAndAFailingInstallerAreReported()
        {
            Setup.Mount(HostType.Engine);
            var installer = NodesMediator.Instance.Get<IInstallPatchComponent>();
            var logs = Directory.CreateTempSubdirectory().FullName;

            // A patch whose upgrade code differs from the installation's is rejected as not valid
            // before anything runs.
            Assert.Equal(PatchInstallationError.PatchFileNotValid, Install(installer, Setup.Patch("{00000000-1111-2222-3333-444444444444}"), logs).InstallationError);
            // With executable false the copy gets only UserRead, and the installer reports this as
            // a signature failure.
            Assert.Equal(PatchInstallationError.FileSignatureIsNotValid, Install(installer, Setup.Patch(RightCode, executable: false), logs).InstallationError);
            var failed = Install(installer, Setup.Patch(RightCode, installExit: 3), logs);
            Assert.Equal(PatchInstallationError.InstallationWentWrong, failed.InstallationError);
            // The installer's own exit code is passed through unchanged, here 3.
            Assert.Equal(3, failed.ExitCode);
        }

        [Fact]
        public void ValidationReportsExtractionAndXmlFailuresAndRemovesItsFolder()
        {
            // TMPDIR is redirected because on Unix the .NET temp path follows it, so both the
            // patch folders and any extraction folder land in this fresh directory.
            var temp = Directory.CreateTempSubdirectory().FullName;
            var previous = Environment.GetEnvironmentVariable("TMPDIR");
            Environment.SetEnvironmentVariable("TMPDIR", temp);
            try
            {
                // A nonzero extract exit code means extraction failed, and the upgrade code is not
                // checked.
                Assert.Equal(PatchValidationError.ExtractionFailed, PatchValidator.ValidatePatchFile(Setup.Patch(RightCode, extractExit: 2), Setup.UpgradeCode));
                // An empty upgrade code in the patch counts as bad XML information, not as a wrong
                // code.
                Assert.Equal(PatchValidationError.InvalidXmlInformation, PatchValidator.ValidatePatchFile(Setup.Patch(""), Setup.UpgradeCode));
                Assert.Equal(PatchValidationError.WrongUpgradeCode, PatchValidator.ValidatePatchFile(Setup.Patch(RightCode), Guid.NewGuid()));
                // The lower-case code still matches, so the comparison ignores case.
                Assert.Equal(PatchValidationError.Success, PatchValidator.ValidatePatchFile(Setup.Patch(RightCode.ToLowerInvariant()), Setup.UpgradeCode));
                // Patch folders start with "patch", so only a brace-named extraction folder left
                // behind would fail this check.
                Assert.DoesNotContain(Directory.GetDirectories(temp), d => Path.GetFileName(d).StartsWith("{"));
            }
            finally
            {
                // Restored even on failure, because the tests share the process environment.
                Environment.SetEnvironmentVariable("TMPDIR", previous);
            }
        }

        [Fact]
        public void ACoreHostCallsTheEngineComponentOverTheNamedPipe()
        {
            Setup.Mount(HostType.Core);
            var remote = NodesMediator.Instance.Get<IInstallPatchComponent>();
            // Under a Core host the mediator hands out a component other than the in-process
            // InstallPatchComponent, one that forwards its calls.
            Assert.IsNotType<InstallPatchComponent>(remote);

            // The engine's host: its pipe security is Windows only, so the server is bound here
            // as GrpcOutOfProcServer binds it, on the stand-in pipe.
            Setup.Mount(HostType.Engine);
            // The pipe name must be the one the Core host's component connects to, or the ping
            // below fails.
            using var server = new NamedPipeServer("drarivel-update-tool-ipc-process", new());
            DrarivelGrpcServices.DrarivelRemoteService.BindService(server.ServiceBinder, new DrarivelRemoteServiceImpl(new Drarivel.Updates.Mediator.NodesRemoteNexus()));
            server.Start();

            Assert.True(remote.PingInstallationContainer());
            var logs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");
            Assert.Equal(PatchInstallationError.None, Install(remote, Setup.Patch(RightCode), logs).InstallationError);
            Assert.Equal(2, Directory.GetFiles(logs).Length);

            // A log folder that cannot be created makes the engine side throw, and the
            // FileNotFoundException comes back through the pipe to the caller with the path in its
            // message.
            var e = Assert.Throws<FileNotFoundException>(() => Install(remote, Setup.Patch(RightCode), "/proc/absent/logs"));
            Assert.Contains("/proc/absent", e.Message);
        }

        [Fact]
        public void InstallerArgumentsAreTrimmedQuotedAndCarryTheReinstallLetters()
        {
            var process = new InstallshieldInstallation("/p/setup.exe")
                .AddArgument("  /s ")
                .AddMSIArgument("/l*v \"C:\\a b.log\"")
                .AddReinstallModeArgument(ReinstallOptionCodes.c | ReinstallOptionCodes.e | ReinstallOptionCodes.v)
                .AddReinstallModeArgument(ReinstallOptionCodes.None)
                .BuildProcess();

            Assert.Equal("/p/setup.exe", process.StartInfo.FileName);
            // "  /s " is trimmed, each MSI argument is wrapped as /v"..." with its inner quotes
            // escaped as \", the letters c, e and v come out as "ecv" whatever order they are
            // passed in, and None still adds an empty REINSTALLMODE.
            Assert.Equal("/s /v\"/l*v \\\"C:\\a b.log\\\"\" /v\"REINSTALLMODE=ecv\" /v\"REINSTALLMODE=\"", process.StartInfo.Arguments);
        }
    }
}
