/*
 * Runs the SqlServerStandIn program under dotnet on a free port and waits for its first line of
 * output before going on. It then sets the admin user and password environment variables for this
 * process. Server gives the host and port in SQL Server's comma form, and Dispose kills the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DRARIVEL.Acctg.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServerStandIn, built with the solution) in a process of
    /// its own, and the host program's login settings pointing at it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;

        public int Port { get; } = WindowDriver.FreePort();

        public StandIn()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the folder that holds Enterprise.sln; if there is
            // none, root becomes null and this throws.
            while (!File.Exists(Path.Combine(root.FullName, "Enterprise.sln")))
            {
                root = root.Parent;
            }
            // Takes the first build under bin whose path contains net10.0, whatever its
            // configuration.
            var dll = Directory.GetFiles(Path.Combine(root.FullName, "stubs", "SqlServerStandIn", "bin"), "SqlServerStandIn.dll", SearchOption.AllDirectories)
                .First(f => f.Contains("net10.0"));
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --Port {Port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server prints its first line, which is taken as the sign that it is
            // listening.
            process.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("NPS_SQL_ADMIN_USER", "sa");
            Environment.SetEnvironmentVariable("NPS_SQL_ADMIN_PWD", "stand-in");
        }

        public string Server => "127.0.0.1," + Port;

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
