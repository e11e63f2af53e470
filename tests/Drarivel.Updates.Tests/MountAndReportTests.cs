/*
 * Mounts the updates client through Setup and checks the reporting component against a
 * ReleaseApiServer started in-process on a free URL. The tests cover which components the mediator
 * resolves after mounting and what the log records. They also cover how a mount failure is
 * wrapped, a report posted and read back, a timeout and a 404 reaching the caller, query
 * parameters merged into a request URL, and the texts of the strings resource. Tests that use the
 * mediator mount first, so it reflects the latest Setup.Mount call.
 */
using System.Net;
using System.Text.Json.Nodes;
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Exceptions;
using Drarivel.Updates.Client.Domain.Reporting;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Client.Nodes.Reporting;
using Drarivel.Updates.Client.Resources.Strings;
using ReleaseApi;

namespace Drarivel.Updates.Tests
{
    public class MountAndReportTests
    {
        /// <summary>
        /// delay goes to the server as DelayMilliseconds to hold back its responses; the caller
        /// disposes the returned app.
        /// </summary>
        private static async Task<(Microsoft.AspNetCore.Builder.WebApplication, string)> StartReleaseApi(int delay = 0)
        {
            var url = Setup.FreeUrl();
            var app = ReleaseApiServer.Create(new[] { "--urls", url, "--DelayMilliseconds", delay.ToString() });
            await app.StartAsync();
            return (app, url);
        }

        /// <summary>
        /// Shared by the tests; with ExitCode 0 the stored report is expected to read
        /// InstallationError None.
        /// </summary>
        private static readonly InstallationReport Report = new() { ApplicationName = "Workstation", Version = "2.1", ExitCode = 0, InstallationUpgradeCode = Setup.UpgradeCode };

        [Fact]
        public void MountingWakesReportingAndPassesOverAbsentComponentsInTheLog()
        {
            // The URL is only checked as the configured REST host.
            Setup.Mount(HostType.Core, "http://127.0.0.1:5999");

            var reporting = Assert.IsType<ReportingComponent>(NodesMediator.Instance.Get<IReportingComponent>());
            Assert.Equal("http://127.0.0.1:5999", reporting.RestConfiguration.Host);
            // The cloud retriever's assembly is absent, so the mediator returns null and the log
            // names the missing DLL.
            Assert.Null(NodesMediator.Instance.Get<ICloudRetrieverComponent>());

            var log = File.ReadAllText(Path.Combine(Setup.LogsFolder, "UpdatesTests.log"));
            Assert.Contains("Mounting container.", log);
            Assert.Contains("Component ICloudRetrieverComponent is not present (Drarivel.Updates.Client.Nodes.PortalRetriever.dll)", log);
            Assert.Contains("All members had been mounted successfully.", log);
        }

        [Fact]
        public void AFailureInsideMountIsRaisedAsContainerException()
        {
            // A Process host fails while starting the IPC server, and the cause sits two levels
            // down: a ContainerException wraps the initialisation ContainerException, which wraps
            // an IpcServerException.
            var e = Assert.Throws<ContainerException>(() => Setup.Mount(HostType.Process));
            var initialisation = Assert.IsType<ContainerException>(e.InnerException);
            Assert.Equal("Imposible to initialize the IPC Server.", initialisation.Message);
            Assert.IsType<IpcServerException>(initialisation.InnerException);
        }

        [Fact]
        public async Task AReportIsPostedToTheReleaseApiAndStored()
        {
            var (api, url) = await StartReleaseApi();
            await using var _ = api;
            Setup.Mount(HostType.Core, url);

            NodesMediator.Instance.Get<IReportingComponent>().ReportInstallation(Report, 5000);

            // The download endpoint lists the stored reports; exactly one must be there, so each
            // test needs its own server.
            var stored = JsonNode.Parse(await new HttpClient().GetStringAsync(url + "/api/release/download")).AsArray();
            var report = Assert.Single(stored);
            Assert.Equal("2.1", (string)report["Version"]);
            Assert.Equal("None", (string)report["InstallationError"]);
            Assert.Equal(Setup.UpgradeCode.ToString(), (string)report["InstallationUpgradeCode"]);
        }

        [Fact]
        public async Task ASlowApiTimesOutAndAnErrorStatusReachesTheCaller()
        {
            var (api, url) = await StartReleaseApi(delay: 2000);
            await using var _ = api;
            Setup.Mount(HostType.Core, url);
            var reporting = NodesMediator.Instance.Get<IReportingComponent>();
            // The server waits 2000 ms and the call allows 200, so it must throw
            // TimeoutRequestException.
            Assert.Throws<TimeoutRequestException>(() => reporting.ReportInstallation(Report, 200));

            // Mounting again with a path the API does not serve makes the post get a 404, which
            // reaches the caller as an HttpRequestException that carries the status.
            Setup.Mount(HostType.Core, url + "/missing");
            var e = Assert.Throws<HttpRequestException>(() => NodesMediator.Instance.Get<IReportingComponent>().ReportInstallation(Report, 5000));
            Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
        }

        [Fact]
        public async Task UrlParametersAreAddedToTheQuery()
        {
            var url = Setup.FreeUrl();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // Captures the raw URL of the first request and closes the response without a body.
            var seen = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var raw = context.Request.RawUrl;
                context.Response.Close();
                return raw;
            });
            var reporting = new ReportingComponent();
            // The component is woken directly with only a cloud REST host, without any mounting.
            reporting.WakeUp(null, new() { Cloud = new() { RestApiHost = url } });

            await reporting.RequestServerGet("api/patches?channel=beta&page=1", new() { ["page"] = "2", ["name"] = "a b&c" });

            // page=2 replaces the query's page=1 rather than being added as a second page, and
            // name is form-encoded, so a space becomes + and & becomes %26.
            Assert.Equal("/api/patches?channel=beta&page=2&name=a+b%26c", await seen);
        }

        [Fact]
        public void TheStringsResourceReturnsItsTexts()
        {
            Assert.Equal("Update Installer", CommonStringsResource.TitleUpdateInstaller);
            Assert.Equal("Required service '{0}' hasn't started", CommonStringsResource.DescriptionRequiredService_0_HasNotStarted);
            Assert.Equal("A restart is required to complete the installation.", CommonStringsResource.ErrorRebootNeeded);
        }
    }
}
