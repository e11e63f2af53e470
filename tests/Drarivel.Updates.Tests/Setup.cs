using System.Runtime.CompilerServices;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Logger;
using Drarivel.Updates.Client.Workstation.CoreContainer;

// The tests share the static mediator, the process environment and the log, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drarivel.Updates.Tests
{
    public static class Setup
    {
        public static readonly string LogsFolder = Directory.CreateTempSubdirectory("updates-logs").FullName;
        public static readonly Guid UpgradeCode = Guid.Parse("6f1c2f43-4d36-4b8e-9d7a-1f0a8f3c5e21");

        /// <summary>Like the workstation program, the log is placed before anything logs.</summary>
        [ModuleInitializer]
        public static void PlaceTheLog() => Log.SetConfiguration("UpdatesTests", LogsFolder);

        public static void Mount(HostType host, string restApiHost = "http://127.0.0.1:1") =>
            new CoreContainer(host).Mount(UpgradeCode, Guid.NewGuid(), "Workstation", "Users", restApiHost, 60);

        public static string FreeUrl()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return $"http://127.0.0.1:{port}";
        }

        /// <summary>A stand-in patch executable in a folder of its own, with its settings in the environment.</summary>
        public static string Patch(string upgradeCode, int installExit = 0, int extractExit = 0, bool executable = true)
        {
            Environment.SetEnvironmentVariable("PATCH_UPGRADE_CODE", upgradeCode);
            Environment.SetEnvironmentVariable("PATCH_INSTALL_EXIT", installExit.ToString());
            Environment.SetEnvironmentVariable("PATCH_EXTRACT_EXIT", extractExit.ToString());
            var path = Path.Combine(Directory.CreateTempSubdirectory("patch").FullName, "patch.exe");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "patch.sh"), path);
            File.SetUnixFileMode(path, executable ? UnixFileMode.UserRead | UnixFileMode.UserExecute : UnixFileMode.UserRead);
            return path;
        }
    }
}
