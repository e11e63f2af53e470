/*
 * Collects installer command-line arguments through chained calls and turns them into an unstarted
 * Process whose arguments are joined by single spaces. Arguments meant for MSI are wrapped so they
 * pass through the /v switch.
 */
using System.Diagnostics;

namespace Drarivel.Updates.Client.Nodes.InstallPatch;

    public class InstallshieldInstallation
    {
        private string installerPath;
        public List<string> arguments;

        public InstallshieldInstallation(string installerPath)
        {
            this.arguments = new List<string>();
            this.installerPath = installerPath;
        }

        public InstallshieldInstallation AddArgument(string argument)
        {
            // Each argument is trimmed before being stored, so surrounding whitespace never
            // reaches the command line.
            arguments.Add(argument.Trim());
            return this;
        }

        public InstallshieldInstallation AddMSIArgument(string msiArgument)
        {
            // Example: /l*v "x.log" becomes /v"/l*v \"x.log\"", because inner quotes are
            // backslash-escaped before wrapping.
            var processedArgument = "/v\"" + EscapeMsiArgument(msiArgument) + "\"";
            return AddArgument(processedArgument);
        }

        /// <summary>
        /// Returns the process unstarted; the caller starts it and disposes it.
        /// </summary>
        public Process BuildProcess()
        {
            return new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = String.Join(" ", arguments)
                }
            };
        }

        private string EscapeMsiArgument(string msiArgument)
        {
            return msiArgument.Replace("\"", "\\\"");
        }
    }
