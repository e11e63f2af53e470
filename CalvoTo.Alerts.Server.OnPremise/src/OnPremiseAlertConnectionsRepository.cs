/*
 * Implements the alert connection repository by passing each call, arguments unchanged, to an
 * injected data-access object that holds the connection data.
 */
using CalvoTo.Alerts.Server.DAO.Interfaces;
using CalvoTo.Alerts.Server.Repository.Interfaces;
using System.Collections.Generic;

namespace CalvoTo.Alerts.Server.OnPremise
{
    public class OnPremiseAlertConnectionsRepository : IAlertConnectionsRepository
    {
        private readonly IAlertConnectionsDAO _alertsConnectionsDao;

        public OnPremiseAlertConnectionsRepository(IAlertConnectionsDAO alertsConnectionsDao)
        {
            _alertsConnectionsDao = alertsConnectionsDao;
        }

        public void AddUser(string orgDB, string userID, string connectionId)
        {
            _alertsConnectionsDao.AddUser(orgDB, userID, connectionId);
        }

        public List<string> GetConnectionIds(string orgDB)
        {
            return _alertsConnectionsDao.GetConnectionIds(orgDB);
        }

        /// <summary>
        /// Overload that narrows the lookup to one user within the organization database and
        /// returns the data-access object's list as is.
        /// </summary>
        public List<string> GetConnectionIds(string orgDB, string user)
        {
            return _alertsConnectionsDao.GetConnectionIds(orgDB, user);
        }

        /// <summary>
        /// Takes the same three values as AddUser, so a connection is removed by the organization,
        /// user and connection id it was added with.
        /// </summary>
        public void RemoveUser(string orgDB, string userID, string connectionId)
        {
            _alertsConnectionsDao.RemoveUser(orgDB, userID, connectionId);
        }
    }
}
