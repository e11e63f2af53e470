/*
 * The file holds the test support code. LogLines is installed once as the sink of Serilog's static
 * logger. RunningServer builds and starts the program's host with settings pointing at a free
 * loopback port and gives tests an HttpClient on that address. Wait polls a condition until it
 * holds or a timeout passes. The log is static and shared, so it gathers lines from every server
 * started in the test process.
 */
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
        /// <summary>
        /// Has searches every line logged since the process started, including lines from earlier
        /// tests.
        /// </summary>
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
            // The static constructor runs before the first RunningServer is created, so the logger
            // is replaced before any host logs. The Debug minimum lets debug lines reach the sink.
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
            // Port 0 lets the system choose a free port. The listener is stopped at once, so the
            // port is free when returned, though nothing reserves it afterwards.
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
            // consoleMode picks which of the program's builders wires the host; the other test
            // settings pass straight into ApplicationSettings.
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

    public static class Wait
    {
        /// <summary>
        /// Polls every 50 ms until ms milliseconds have passed. One last check after the deadline
        /// still counts a condition that became true late. An exception thrown by the condition
        /// propagates to the test.
        /// </summary>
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
