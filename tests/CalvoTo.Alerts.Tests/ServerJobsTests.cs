/*
 * These are end-to-end tests of the server, mostly in console mode. Real AlertClient connections
 * join organisations, and alerts are posted to api/alerts over HTTP. They cover the sample alerts,
 * the service and Swagger switches, connection listing, desktop delivery to the listed users only,
 * e-mail through an SmtpSink with a send failure that is only logged, and an alert with a blank ID
 * being dropped. Each alert test waits until the server lists the connections before posting, so
 * delivery does not race registration.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using CalvoTo.Alerts.Client;
using CalvoTo.Alerts.Server.Main;

namespace CalvoTo.Alerts.Tests
{
    public class ServerJobsTests
    {
        /// <summary>
        /// Each received alert is stored as "Importance|Message". The assertion right after Connect
        /// expects the client to be connected by the time Connect returns.
        /// </summary>
        private static AlertClient Connect(RunningServer server, string user, string org, ConcurrentQueue<string> received)
        {
            var client = new AlertClient();
            client.ReceivedAlert += (s, e) => received.Enqueue(e.Importance + "|" + e.Message);
            client.Connect(server.Url, user, "SysDB", org);
            Assert.True(client.IsConnected);
            return client;
        }

        private static async Task<List<string>> Connections(RunningServer server, string org) =>
            await server.Http.GetFromJsonAsync<List<string>>("api/connections/" + org);

        private static Task<HttpResponseMessage> PostAlert(RunningServer server, object alert) =>
            server.Http.PostAsJsonAsync("api/alerts", alert);

        [Fact]
        public async Task ConsoleModeServesTheSampleAlerts()
        {
            await using var server = await RunningServer.StartAsync();
            var all = await server.Http.GetFromJsonAsync<List<Dictionary<string, string>>>("api/alerts");
            // Console mode serves three fixed sample alerts, and asking for id 5 returns one named
            // "TestAlert". Swagger answers 404 unless forced, and AlertsService is not registered
            // as a hosted service.
            Assert.Equal(new[] { "TestAlert1", "TestAlert2", "TestAlert3" }, all.Select(a => a["alertID"]));
            var one = await server.Http.GetFromJsonAsync<Dictionary<string, string>>("api/alerts/5");
            Assert.Equal("TestAlert", one["alertID"]);
            Assert.Equal(HttpStatusCode.NotFound, (await server.Http.GetAsync("swagger/v1/swagger.json")).StatusCode);
            Assert.DoesNotContain(server.Host.Services.GetServices<IHostedService>(), s => s is AlertsService);
        }

        [Fact]
        public async Task ServiceModeLogsTheServiceStartAndStop()
        {
            // The server is disposed by hand, not with await using, so the stop message can be
            // checked after DisposeAsync.
            var server = await RunningServer.StartAsync(consoleMode: false);
            Assert.Contains(server.Host.Services.GetServices<IHostedService>(), s => s is AlertsService);
            Assert.True(RunningServer.Log.Has("*** Starting DRARIVEL Alerts service ***"));
            await server.DisposeAsync();
            Assert.True(RunningServer.Log.Has("*** Stopping DRARIVEL Alerts service ***"));
        }

        [Fact]
        public async Task SwaggerAnswersWhenForced()
        {
            await using var server = await RunningServer.StartAsync(forceSwagger: true);
            var doc = await server.Http.GetStringAsync("swagger/v1/swagger.json");
            Assert.Contains("/api/Alerts", doc);
            // The hub path is matched ignoring case because the test does not rely on its casing
            // in the Swagger document.
            Assert.Contains("/alertHub", doc, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(HttpStatusCode.OK, (await server.Http.GetAsync("swagger/index.html")).StatusCode);
        }

        [Fact]
        public async Task AConnectionIsListedUnderItsOrganisationUntilItDisconnects()
        {
            await using var server = await RunningServer.StartAsync();
            var client = Connect(server, "user1", "OrgA", new());
            Assert.True(await Wait.Until(() => Connections(server, "OrgA").Result.Count == 1));
            Assert.Empty(await Connections(server, "OrgB"));
            client.Disconnect();
            Assert.False(client.IsConnected);
            Assert.True(await Wait.Until(() => Connections(server, "OrgA").Result.Count == 0));
        }

        [Fact]
        public async Task ADesktopAlertReachesTheListedUsersOnly()
        {
            await using var server = await RunningServer.StartAsync();
            ConcurrentQueue<string> got1 = new(), got2 = new(), got3 = new();
            var c1 = Connect(server, "user1", "OrgA", got1);
            var c2 = Connect(server, "user2", "OrgA", got2);
            var c3 = Connect(server, "user3", "OrgA", got3);
            await Wait.Until(() => Connections(server, "OrgA").Result.Count == 3);

            // UserGUIDs is a comma-separated list. user3 is in the same organisation but not
            // listed, so it must receive nothing.
            await PostAlert(server, new { AlertID = "A1", OrgDB = "OrgA", Importance = "High", Message = "Disk full", DesktopNotice = "1", EmailNotice = "0", UserGUIDs = "user1,user2" });

            Assert.True(await Wait.Until(() => got1.Count == 1 && got2.Count == 1));
            Assert.Equal("High|Disk full", got1.Single());
            await Task.Delay(300);
            Assert.Empty(got3);
            c1.Disconnect(); c2.Disconnect(); c3.Disconnect();
        }

        [Fact]
        public async Task AnEmailAlertGoesThroughSmtpAndAWrongPortIsOnlyLogged()
        {
            using var sink = new SmtpSink();
            await using var server = await RunningServer.StartAsync();
            var got = new ConcurrentQueue<string>();
            var client = Connect(server, "mailuser", "OrgM", got);
            await Wait.Until(() => Connections(server, "OrgM").Result.Count == 1);

            var alert = new Dictionary<string, string>
            {
                ["AlertID"] = "M1", ["OrgDB"] = "OrgM", ["Importance"] = "Low", ["Message"] = "Backup done",
                ["FromEmail"] = "alerts@example.com", ["Subject"] = "Backup", ["EmailNotice"] = "1", ["DesktopNotice"] = "0",
                ["Emails"] = "a@example.com,b@example.com", ["UserGUIDs"] = "mailuser",
                ["SMTPServerName"] = "127.0.0.1", ["SMTPPortNum"] = sink.Port.ToString(), ["SMTPReqSSL"] = "0",
            };
            // With DesktopNotice "0", only the e-mail is sent. The single message recorded by the
            // sink holds both recipients and the subject.
            Assert.Equal(HttpStatusCode.OK, (await PostAlert(server, alert)).StatusCode);
            Assert.True(await Wait.Until(() => sink.Messages.Count == 1));
            var mail = sink.Messages.Single();
            Assert.Contains("a@example.com", mail);
            Assert.Contains("b@example.com", mail);
            Assert.Contains("Subject: Backup", mail);
            Assert.Empty(got);

            // The second alert reuses the same fields but turns on desktop delivery and points
            // SMTP at a port with nothing listening. The client still receives it, the send
            // failure is only logged, and the sink still has just the first message.
            alert["AlertID"] = "M2";
            alert["DesktopNotice"] = "1";
            alert["SMTPPortNum"] = RunningServer.FreePort().ToString();
            await PostAlert(server, alert);
            Assert.True(await Wait.Until(() => got.Count == 1));
            Assert.True(await Wait.Until(() => RunningServer.Log.Has("SendEmail : Email message failed")));
            Assert.Single(sink.Messages);
            client.Disconnect();
        }

        [Fact]
        public async Task AnAlertWithoutIdIsLoggedAndDropped()
        {
            await using var server = await RunningServer.StartAsync();
            var got = new ConcurrentQueue<string>();
            var client = Connect(server, "user9", "OrgE", got);
            await Wait.Until(() => Connections(server, "OrgE").Result.Count == 1);

            // An AlertID made of a single space counts as empty: the alert is logged as
            // unprocessable, and the listed user receives nothing.
            await PostAlert(server, new { AlertID = " ", OrgDB = "OrgE", Importance = "High", Message = "x", DesktopNotice = "1", UserGUIDs = "user9" });

            Assert.True(await Wait.Until(() => RunningServer.Log.Has("Alert cannot be processed because id is empty")));
            await Task.Delay(300);
            Assert.Empty(got);
            client.Disconnect();
        }
    }
}
