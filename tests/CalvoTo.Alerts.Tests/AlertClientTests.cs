/*
 * Three of these tests drive AlertClient without a working hub: nothing listening, a bare
 * HttpListener, and a client that is never connected. The fourth uses a full server from
 * RunningServer to check that an alert raised by one client reaches only the clients that
 * connected with the same organisation. Received alerts are collected as "Importance|Message"
 * strings in concurrent queues, because the events arrive on other threads.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using CalvoTo.Alerts.Client;

namespace CalvoTo.Alerts.Tests
{
    public class AlertClientTests
    {
        [Fact]
        public void ConnectingWhereNoServerListensLeavesTheClientDisconnected()
        {
            var client = new AlertClient();
            // FreePort hands back a port that was just released, so nothing answers there; Connect
            // must return without throwing and leave IsConnected false.
            client.Connect($"http://127.0.0.1:{RunningServer.FreePort()}/", "u", "s", "o");
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void TheHubIsAskedForBelowTheAddressPath()
        {
            var port = RunningServer.FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener takes only the first request, answers it with 404 and reports its path.
            // This shows which URL the client asked for without a real hub behind it: the address
            // path "/alerts" followed by "alertHub/negotiate".
            var asked = listener.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.StatusCode = 404;
                t.Result.Response.Close();
                return t.Result.Request.Url.AbsolutePath;
            });

            new AlertClient().Connect($"http://127.0.0.1:{port}/alerts", "u", "s", "o");

            Assert.Equal("/alerts/alertHub/negotiate", asked.Result);
        }

        [Fact]
        public void RaisingBeforeConnectThrows()
        {
            var e = Assert.Throws<Exception>(() => new AlertClient().RaiseAlert("id", "High", "m"));
            Assert.Contains("Connect method needs to be called", e.Message);
        }

        [Fact]
        public async Task ARaisedAlertReachesTheClientsOfItsOwnOrganisationOnly()
        {
            await using var server = await RunningServer.StartAsync();
            ConcurrentQueue<string> a1 = new(), a2 = new(), b1 = new();
            var clients = new[] { ("u1", "OrgA", a1), ("u2", "OrgA", a2), ("u3", "OrgB", b1) }.Select(c =>
            {
                var client = new AlertClient();
                client.ReceivedAlert += (s, e) => c.Item3.Enqueue(e.Importance + "|" + e.Message);
                client.Connect(server.Url, c.Item1, "SysDB", c.Item2);
                return client;
            }).ToList();
            // Raising only after both OrgA clients are listed keeps the alert from going out
            // before the server has registered the second receiver.
            await Wait.Until(() => server.Http.GetFromJsonAsync<List<string>>("api/connections/OrgA").Result.Count == 2);

            clients[0].RaiseAlert("R1", "Medium", "Printer jam");

            Assert.True(await Wait.Until(() => a1.Count == 1 && a2.Count == 1));
            Assert.Equal("Medium|Printer jam", a2.Single());
            // The fixed pause gives a wrongly routed alert time to reach b1 before the queue is
            // checked for emptiness.
            await Task.Delay(300);
            Assert.Empty(b1);
            clients.ForEach(c => c.Disconnect());
        }
    }
}
