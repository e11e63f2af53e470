using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using CalvoTo.Alerts.Client;
using CalvoTo.Alerts.Server.DAO.SqlServer;
using CalvoTo.Alerts.Server.Settings;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalvoTo.Alerts.Tests
{
    public class HostModeTests
    {
        private static SqlServerStandIn.Server StartStandIn() =>
            new(0, Path.Combine(AppContext.BaseDirectory, "sql"), "sa", "stand-in");

        /// <summary>
        /// Connect Timeout=5 bounds how long a lookup against an unreachable database waits before
        /// SqlClient gives up.
        /// </summary>
        private static string ConnectionString(int port, string password = "stand-in") =>
            $"Server=127.0.0.1,{port};Database=Alerts;User ID=sa;Password={password};Encrypt=False;Connect Timeout=5";

        private static List<string> Stored(int port)
        {
            using var connection = new SqlConnection(ConnectionString(port));
            connection.Open();
            using var reader = new SqlCommand("SELECT sConnectionID, sOrgDB, sUserID FROM AlertConnections", connection).ExecuteReader();
            var rows = new List<string>();
            while (reader.Read())
            {
                // Each row becomes "org/user/connectionId", so one string comparison checks all
                // three columns. The columns are read in the order 1, 2, 0, not in SELECT order.
                rows.Add($"{reader.GetString(1)}/{reader.GetString(2)}/{reader.GetString(0)}");
            }
            return rows;
        }

        [Fact]
        public async Task ConnectionsAreStoredListedAndRemovedThroughTheProcedures()
        {
            using var standIn = StartStandIn();
            await using var server = await RunningServer.StartAsync(hostMode: true, connectionString: ConnectionString(standIn.Port));
            var client = new AlertClient();
            client.Connect(server.Url, "alice", "SysDB", "OrgH");

            // The row is written after the hub accepts the connection, so the test polls instead
            // of reading it once.
            Assert.True(await Wait.Until(() => Stored(standIn.Port).Count == 1));
            // The server generates the connection ID, so it is taken from the stored row, and the
            // whole row is then checked against it.
            var id = Stored(standIn.Port).Single().Split('/')[2];
            Assert.Equal($"OrgH/alice/{id}", Stored(standIn.Port).Single());
            Assert.Equal(new[] { id }, await server.Http.GetFromJsonAsync<List<string>>("api/connections/OrgH"));

            client.Disconnect();
            Assert.True(await Wait.Until(() => Stored(standIn.Port).Count == 0));
        }

        [Fact]
        public async Task ADesktopAlertFindsTheUsersConnectionsInTheDatabase()
        {
            using var standIn = StartStandIn();
            await using var server = await RunningServer.StartAsync(hostMode: true, connectionString: ConnectionString(standIn.Port));
            ConcurrentQueue<string> alice = new(), bob = new();
            var c1 = new AlertClient();
            c1.ReceivedAlert += (s, e) => alice.Enqueue(e.Message);
            c1.Connect(server.Url, "alice", "SysDB", "OrgH");
            var c2 = new AlertClient();
            c2.ReceivedAlert += (s, e) => bob.Enqueue(e.Message);
            c2.Connect(server.Url, "bob", "SysDB", "OrgH");
            await Wait.Until(() => Stored(standIn.Port).Count == 2);

            // UserGUIDs names only alice, so the server has to pick her connection out of the two
            // stored for OrgH.
            await server.Http.PostAsJsonAsync("api/alerts", new { AlertID = "H1", OrgDB = "OrgH", Importance = "High", Message = "Stored", DesktopNotice = "1", UserGUIDs = "alice" });

            Assert.True(await Wait.Until(() => alice.Count == 1));
            await Task.Delay(300);
            Assert.Empty(bob);
            c1.Disconnect();
            c2.Disconnect();
        }

        [Fact]
        public async Task AConnectionWithoutOrganisationIsClosedAndTheServerGoesOn()
        {
            // The database port has nothing listening, and the hub is reached directly with only
            // the user ID header and no organisation.
            await using var server = await RunningServer.StartAsync(hostMode: true, connectionString: ConnectionString(RunningServer.FreePort()));
            var connection = new HubConnectionBuilder().WithUrl(server.Url + "alertHub", o => o.Headers.Add("X-SelrofenFA-UserID", "alice")).Build();
            var closed = new TaskCompletionSource<Exception>();
            connection.Closed += e => { closed.TrySetResult(e); return Task.CompletedTask; };

            await connection.StartAsync();

            // A non-null exception in Closed means the server ended the connection with an error.
            // WaitAsync fails the test if that takes longer than five seconds.
            Assert.NotNull(await closed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(HttpStatusCode.OK, (await server.Http.GetAsync("api/alerts")).StatusCode);
        }

        [Fact]
        public async Task WithTheStandInStoppedLookupsFailAndAreLogged()
        {
            var standIn = StartStandIn();
            var port = standIn.Port;
            standIn.Dispose();
            await using var server = await RunningServer.StartAsync(hostMode: true, connectionString: ConnectionString(port));

            var response = await server.Http.GetAsync("api/connections/OrgH");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The failed lookup surfaces as a SqlException in the log and as HTTP 500, while other
            // endpoints still answer.
            Assert.True(RunningServer.Log.Has("Alert Processor code failed : Microsoft.Data.SqlClient.SqlException"));
            Assert.Equal(HttpStatusCode.OK, (await server.Http.GetAsync("api/alerts")).StatusCode);
        }

        [Fact]
        public void TheDaoKeepsConnectionsPerOrganisationAndUserAndReportsServerErrors()
        {
            using var standIn = StartStandIn();
            var dao = new SqlServerAlertConnectionsDAO(NullLogger<SqlServerAlertConnectionsDAO>.Instance,
                new ConnectionStrings { AlertsConnectionString = ConnectionString(standIn.Port) });
            dao.AddUser("OrgA", "u1", "c1");
            dao.AddUser("OrgA", "u1", "c2");
            dao.AddUser("OrgA", "u2", "c3");
            dao.AddUser("OrgB", "u1", "c4");
            dao.RemoveUser("OrgA", "u1", "c1");

            // The arrays are compared in order without sorting, so the DAO must return IDs in the
            // order they were added, unlike the in-memory tests, which sort first.
            Assert.Equal(new[] { "c2", "c3" }, dao.GetConnectionIds("OrgA"));
            Assert.Equal(new[] { "c2" }, dao.GetConnectionIds("OrgA", "u1"));
            Assert.Empty(dao.GetConnectionIds("OrgC"));

            var wrongLogin = new SqlServerAlertConnectionsDAO(NullLogger<SqlServerAlertConnectionsDAO>.Instance,
                new ConnectionStrings { AlertsConnectionString = ConnectionString(standIn.Port, "wrong") });
            Assert.Contains("Login failed for user 'sa'", Assert.Throws<SqlException>(() => wrongLogin.GetConnectionIds("OrgA")).Message);
        }
    }
}
