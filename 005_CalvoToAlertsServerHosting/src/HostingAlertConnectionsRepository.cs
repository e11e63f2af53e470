using CalvoTo.Alerts.Server.DAO.Interfaces;
using CalvoTo.Alerts.Server.Repository.Interfaces;

namespace CalvoTo.Alerts.Server.Hosting
{
    public class HostingAlertConnectionsRepository : IAlertConnectionsRepository
    {
        private readonly IAlertConnectionsDAO _alertConnectionDao;

        public HostingAlertConnectionsRepository(IAlertConnectionsDAO alertConnectionDAO)
        {
            _alertConnectionDao = alertConnectionDAO;

        }

        public void AddUser(string orgDB, string userID, string connectionId)
        {
            // Runs on the thread pool without being awaited, so the call returns before the record
            // is stored and DAO failures never reach the caller.
            System.Threading.Tasks.Task.Run(() =>
            {
                _alertConnectionDao.AddUser(orgDB, userID, connectionId);
            });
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
            // Also not awaited, so it may run before a still-pending AddUser for the same
            // connection.
            System.Threading.Tasks.Task.Run(() =>
            {
                _alertConnectionDao.RemoveUser(orgDB, userID, connectionId);
            });
        }
    }
}
