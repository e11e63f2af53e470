using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CalvoTo.Alerts.Server.Main.Builders;
using CalvoTo.Alerts.Server.Settings;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace CalvoTo.Alerts.Tests
{
    /// <summary>Keeps the log lines that Serilog's static logger writes.</summary>
    public class LogLines : ILogEventSink
    {
        public readonly ConcurrentQueue<string> Lines = new();
        public void Emit(LogEvent logEvent) => Lines.Enqueue(logEvent.RenderMessage());
        public bool Has(string part) => Lines.Any(l => l.Contains(part));
    }

    /// <summary>A running Alerts server, joined by the program's own builders and Startup.</summary>
    public sealed class RunningServer : IAsyncDisposable
    {
        public static readonly LogLines Log = new();
        public IHost Host { get; }
        public string Url { get; }
        public HttpClient Http { get; }

        static RunningServer()
        {
            Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(Log).CreateLogger();
        }

        private RunningServer(IHost host, string url)
        {
            Host = host;
            Url = url;
            Http = new HttpClient { BaseAddress = new Uri(url) };
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static async Task<RunningServer> StartAsync(bool consoleMode = true, bool forceSwagger = false, bool hostMode = false, string connectionString = null)
        {
            var url = $"http://127.0.0.1:{FreePort()}/";
            var settings = new ApplicationSettings
            {
                ServiceSettings = new ServiceSettings { ConsoleMode = consoleMode, ServiceUrl = url, ForceSwagger = forceSwagger, HostMode = hostMode },
                ConnectionStrings = new ConnectionStrings { AlertsConnectionString = connectionString },
            };
            IAppBuilder builder = consoleMode ? new ConsoleBuilder() : new WindowsServiceBuilder();
            var host = builder.CreateHostBuilder(Array.Empty<string>(), settings).Build();
            await host.StartAsync();
            return new RunningServer(host, url);
        }

        public async ValueTask DisposeAsync()
        {
            await Host.StopAsync();
            Host.Dispose();
        }
    }

    /// <summary>A local SMTP sink that keeps each message it is given.</summary>
    public sealed class SmtpSink : IDisposable
    {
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
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    var data = new StringBuilder();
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

    public static class Wait
    {
        public static async Task<bool> Until(Func<bool> condition, int ms = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                await Task.Delay(50);
            }
            return condition();
        }
    }
}
