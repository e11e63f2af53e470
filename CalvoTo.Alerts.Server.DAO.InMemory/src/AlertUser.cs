/*
 * Holds one user's name and the set of their connection ids.
 */
namespace CalvoTo.Alerts.Server.DAO.InMemory
{
    internal class AlertUser
    {
        public string Name { get; set; }
        public HashSet<string> ConnectionIds { get; set; }
    }
}
