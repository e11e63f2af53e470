/*
 * Runs a minimal SMTP server on a loopback port chosen by the OS and keeps the body of every DATA
 * section in Messages. The constructor starts the listener and the accept loop, and each accepted
 * client is served on a task of its own. Those tasks all write to Messages, which is why it is a
 * concurrent queue. Dispose stops the listener, which makes the pending accept throw and so ends
 * the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CalvoTo.Alerts.Tests
{
    /// <summary>A local SMTP sink that keeps each message it is given.</summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; Port reads the chosen one back after Start.
        /// </summary>
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Messages = new();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            listener.Start();
            _ = Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                // Any failure here ends the loop quietly, including the one that Stop in Dispose
                // causes.
                try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using var _ = client;
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 sink");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                // Only the first word is looked at, case-insensitively, so MAIL FROM, RCPT TO and
                // any unknown verb all get "250 ok".
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    var data = new StringBuilder();
                    // The body ends at a line that holds only a dot, or at end of stream, and is
                    // still queued in the second case; AppendLine rejoins the lines with
                    // Environment.NewLine.
                    while ((line = await reader.ReadLineAsync()) != null && line != ".")
                    {
                        data.AppendLine(line);
                    }
                    Messages.Enqueue(data.ToString());
                    await writer.WriteLineAsync("250 queued");
                }
                else if (verb == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    return;
                }
                else
                {
                    await writer.WriteLineAsync(verb == "EHLO" ? "250 sink" : "250 ok");
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
