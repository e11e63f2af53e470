namespace CalvoTo.Alerts.Server.Repository.Interfaces
{
    /// <summary>
    /// The connections of each user of an organisation, as the hub and the processor see them.
    /// </summary>
    public interface IAlertConnectionsRepository
    {
        void AddUser(string orgDB, string userID, string connectionId);
        void RemoveUser(string orgDB, string userID, string connectionId);
        List<string> GetConnectionIds(string orgDB);
        List<string> GetConnectionIds(string orgDB, string user);
    }
}
