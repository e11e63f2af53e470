using CalvoTo.Alerts.Server.DAO.Interfaces;
using CalvoTo.Alerts.Server.Repository.Interfaces;

namespace CalvoTo.Alerts.Server.Hosting
{
    public class HostingAlertConnectionsRepository : IAlertConnectionsRepository
    {
        private readonly IAlertConnectionsDAO _alertConnectionDao;
        private readonly object _pendingLock = new();
        private System.Threading.Tasks.Task _pending = System.Threading.Tasks.Task.CompletedTask;

        public HostingAlertConnectionsRepository(IAlertConnectionsDAO alertConnectionDAO)
        {
            _alertConnectionDao = alertConnectionDAO;

        }

        public void AddUser(string orgDB, string userID, string connectionId)
        {
            Enqueue(() => _alertConnectionDao.AddUser(orgDB, userID, connectionId));
        }

        public System.Collections.Generic.List<string> GetConnectionIds(string orgDB)
        {
            return _alertConnectionDao.GetConnectionIds(orgDB);
        }

        public System.Collections.Generic.List<string> GetConnectionIds(string orgDB, string user)
        {
            return _alertConnectionDao.GetConnectionIds(orgDB, user);
        }

        public void RemoveUser(string orgDB, string userID, string connectionId)
        {
            Enqueue(() => _alertConnectionDao.RemoveUser(orgDB, userID, connectionId));
        }

        /// <summary>
        /// Runs the DAO call on the thread pool without being awaited, so the caller returns before
        /// the record changes and DAO failures never reach it. Each call waits for the one before
        /// it, so a connection's RemoveUser never runs before its AddUser.
        /// </summary>
        private void Enqueue(System.Action daoCall)
        {
            lock (_pendingLock)
            {
                _pending = _pending.ContinueWith(_ => daoCall());
            }
        }
    }
}
