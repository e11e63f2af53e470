// Does the workstation program's part for the updates client: mounts CoreContainer and uses the
// components the mediator hands out.
//   mount <restApiHost>                                   Core host: mount, then report an installation
//   install <patchFile> <upgradeCode> <logsFolder>        Engine host: validate and install a patch
//   remote <patchFile> <upgradeCode> <logsFolder>         Core host calling the engine over the named pipe
//   process                                               try to mount a Process host (Windows only)
//   strings                                               print the common strings resource
// Logs go to ./Logs/UpdatesClientExample.log.
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Reporting;
using Drarivel.Updates.Client.Logger;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Client.Resources.Strings;
using Drarivel.Updates.Client.Workstation.CoreContainer;

Log.SetConfiguration("UpdatesClientExample", Path.Combine(Directory.GetCurrentDirectory(), "Logs"));
var installationUpgradeCode = Guid.Parse("6f1c2f43-4d36-4b8e-9d7a-1f0a8f3c5e21");
var installationProductCode = Guid.Parse("0b7e5c8a-2a61-4f55-8f44-3c1d9e7a6b10");

void Mount(HostType host, string restApiHost = "http://127.0.0.1:5090") =>
    new CoreContainer(host).Mount(installationUpgradeCode, installationProductCode, "Workstation", "Users", restApiHost, 60);

void Install(IInstallPatchComponent installer, string[] a)
{
    var result = installer.InstallPatch("1.0", Guid.Parse(a[2]), Path.GetFullPath(a[1]), Path.GetFullPath(a[3]));
    Console.WriteLine($"Exit code {result.ExitCode}, error {result.InstallationError}");
}

switch (args.FirstOrDefault())
{
    case "mount":
        Mount(HostType.Core, args[1]);
        try
        {
            NodesMediator.Instance.Get<IReportingComponent>().ReportInstallation(new InstallationReport
            {
                ApplicationName = "Selrofen DRARIVEL Workstation", InstallationUpgradeCode = installationUpgradeCode,
                Version = "1.0", InstalledOn = DateTime.UtcNow,
            }, 5000);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Mounted; the report failed with {e.GetType().Name}: {e.Message}");
            return 2;
        }
        Console.WriteLine("Mounted and reported the installation.");
        break;
    case "install":
        Mount(HostType.Engine);
        Install(NodesMediator.Instance.Get<IInstallPatchComponent>(), args);
        break;
    case "remote":
        // The engine would run in its own Process or Service host, whose pipe security is Windows
        // only; here this process plays both parts: the Core host's proxy, and the engine's
        // component served on the stand-in named pipe.
        Mount(HostType.Core);
        var remote = NodesMediator.Instance.Get<IInstallPatchComponent>();
        Mount(HostType.Engine);
        var server = new GrpcDotNetNamedPipes.NamedPipeServer("drarivel-update-tool-ipc-process", new());
        DrarivelGrpcServices.DrarivelRemoteService.BindService(server.ServiceBinder,
            new Drarivel.Updates.Ipc.gRPC.Server.DrarivelRemoteServiceImpl(new Drarivel.Updates.Mediator.NodesRemoteNexus()));
        server.Start();
        Console.WriteLine($"Proxy {remote.GetType().Name}: ping {remote.PingInstallationContainer()}");
        try
        {
            Install(remote, args);
        }
        catch (Exception e)
        {
            Console.WriteLine($"The engine threw {e.GetType().Name}: {e.Message}");
        }
        server.Kill();
        break;
    case "process":
        try
        {
            Mount(HostType.Process);
        }
        catch (Drarivel.Updates.Client.Domain.Exceptions.ContainerException e)
        {
            Console.WriteLine($"{e.Message} <- {e.InnerException?.Message} <- {e.InnerException?.InnerException?.Message} <- {e.InnerException?.InnerException?.InnerException?.Message}");
        }
        break;
    case "strings":
        Console.WriteLine(CommonStringsResource.TitleUpdateInstaller);
        Console.WriteLine(string.Format(CommonStringsResource.DescriptionRequiredService_0_HasNotStarted, "Installer"));
        Console.WriteLine(CommonStringsResource.ErrorRebootNeeded);
        break;
    default:
        Console.WriteLine("Subcommands: mount, install, remote, process, strings (see the comment at the top of Program.cs)");
        return 1;
}
return 0;
