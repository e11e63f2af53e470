/*
 * These tests check that the in-memory store keeps connection IDs per organisation and per user,
 * that removing a connection leaves the rest in place, and that concurrent adds, removes and
 * lookups lose no connection.
 */
using CalvoTo.Alerts.Server.DAO.InMemory;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalvoTo.Alerts.Tests
{
    public class InMemoryDaoTests
    {
        [Fact]
        public void ConnectionsAreKeptPerOrganisationAndUser()
        {
            var dao = new InMemoryAlertConnectionsDAO(NullLogger<InMemoryAlertConnectionsDAO>.Instance);
            dao.AddUser("OrgA", "u1", "c1");
            dao.AddUser("OrgA", "u1", "c2");
            dao.AddUser("OrgA", "u2", "c3");
            dao.AddUser("OrgB", "u1", "c4");

            // IDs are sorted before comparing because the test does not rely on the store
            // returning them in insertion order.
            Assert.Equal(new[] { "c1", "c2", "c3" }, dao.GetConnectionIds("OrgA").OrderBy(c => c));
            Assert.Equal(new[] { "c1", "c2" }, dao.GetConnectionIds("OrgA", "u1").OrderBy(c => c));
            Assert.Equal(new[] { "c4" }, dao.GetConnectionIds("OrgB", "u1"));
            Assert.Empty(dao.GetConnectionIds("OrgC"));
            Assert.Empty(dao.GetConnectionIds("OrgA", "nobody"));
        }

        [Fact]
        public void RemovingTheLastConnectionRemovesTheUserOnly()
        {
            var dao = new InMemoryAlertConnectionsDAO(NullLogger<InMemoryAlertConnectionsDAO>.Instance);
            dao.AddUser("OrgA", "u1", "c1");
            dao.AddUser("OrgA", "u1", "c2");
            dao.AddUser("OrgA", "u2", "c3");

            dao.RemoveUser("OrgA", "u1", "c1");
            Assert.Equal(new[] { "c2" }, dao.GetConnectionIds("OrgA", "u1"));
            dao.RemoveUser("OrgA", "u1", "c2");
            Assert.Empty(dao.GetConnectionIds("OrgA", "u1"));
            Assert.Equal(new[] { "c3" }, dao.GetConnectionIds("OrgA"));
            // Removing from an unknown organisation must simply not throw; the test passes as long
            // as this call returns.
            dao.RemoveUser("OrgX", "u1", "c1");
        }

        [Fact]
        public void ConcurrentConnectionsAreNeitherLostNorBreakTheStore()
        {
            var dao = new InMemoryAlertConnectionsDAO(NullLogger<InMemoryAlertConnectionsDAO>.Instance);
            var lost = 0;
            // Both tasks share organisation OrgA and user u. The first repeatedly adds and removes
            // "x", which empties u's set each time, while the second adds "y" and checks it at
            // once. If dropping the emptied user could discard "y" after it was added, the second
            // task would count it as lost. Each pass also adds or looks up a new organisation
            // "Org"+i, so the organisation map grows while it is read.
            Parallel.Invoke(
                // One session of a user opens and closes over and over, and new organisations come in.
                () =>
                {
                    for (var i = 0; i < 200000; i++)
                    {
                        dao.AddUser("OrgA", "u", "x");
                        dao.RemoveUser("OrgA", "u", "x");
                        dao.AddUser("Org" + i, "v", "c");
                    }
                },
                // Another session of the same user connects meanwhile and must stay listed.
                () =>
                {
                    for (var i = 0; i < 200000; i++)
                    {
                        dao.AddUser("OrgA", "u", "y");
                        // Only the second task writes lost, so the counter itself needs no
                        // locking.
                        if (!dao.GetConnectionIds("OrgA", "u").Contains("y")) lost++;
                        dao.RemoveUser("OrgA", "u", "y");
                        dao.GetConnectionIds("Org" + i);
                    }
                });
            Assert.Equal(0, lost);
        }
    }
}
