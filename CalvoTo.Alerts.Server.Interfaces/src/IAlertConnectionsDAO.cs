namespace CalvoTo.Alerts.Server.DAO.Interfaces
{
    /// <summary>
    /// Stores the SignalR connections of each user of an organisation.
    /// </summary>
    public interface IAlertConnectionsDAO
    {
        void AddUser(string orgDB, string userID, string connectionId);
        void RemoveUser(string orgDB, string userID, string connectionId);
        List<string> GetConnectionIds(string orgDB);
        List<string> GetConnectionIds(string orgDB, string userID);
    }
}
