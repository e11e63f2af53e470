/*
 * Keeps connection ids in memory, grouped first by org and then by user. AddUser creates an org's
 * AlertOrg the first time that org is seen. Removal and lookup only act on orgs that already
 * exist, and return empty lists for unknown orgs. Orgs are never taken out of the dictionary here.
 */
using System.Collections.Concurrent;
using CalvoTo.Alerts.Server.DAO.Interfaces;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.DAO.InMemory
{
    public class InMemoryAlertConnectionsDAO : IAlertConnectionsDAO
    {
        private readonly ILogger<InMemoryAlertConnectionsDAO> _logger;

        private ConcurrentDictionary<string, AlertOrg> Orgs = new();

        public InMemoryAlertConnectionsDAO(ILogger<InMemoryAlertConnectionsDAO> logger)
        {
            _logger = logger;
        }

        public void AddUser(string org, string user, string connectionId)
        {
            _logger.LogDebug("Adding User [{User}] with [{ConnectionId}]", user, connectionId);
            if (!Orgs.ContainsKey(org))
            {
                // The lock and the second check stop two callers adding the first user of one org
                // from each assigning a new AlertOrg, where the later one would drop users added
                // to the earlier.
                lock (Orgs)
                {
                    if (!Orgs.ContainsKey(org))
                    {
                        Orgs[org] = new ();
                    }
                }
            }


            if (Orgs.ContainsKey(org)) {
                Orgs[org].AddUser(user, connectionId);
            }
        }

        public void RemoveUser(string org, string user, string connectionId) {
            _logger.LogDebug("Removing User [{User}] with [{ConnectionId}]", user, connectionId);
            if (Orgs.ContainsKey(org)) {
                Orgs[org].RemoveUser(user, connectionId);
            }
        }

        /// <summary>
        /// Collects the connection ids of every user in the org; an unknown org gives an empty
        /// list.
        /// </summary>
        public List<string> GetConnectionIds(string org) {
            var ret = new List<string>();
            if (Orgs.ContainsKey(org)) {
                ret = Orgs[org].GetConnectionIDs();
            }
            return ret;
        }

        public List<string> GetConnectionIds(string org, string user) {
            var ret = new List<string>();
            if (Orgs.ContainsKey(org)) {
                ret = Orgs[org].GetConnectionIDs(user);
            }
            return ret;
        }
    }
}
