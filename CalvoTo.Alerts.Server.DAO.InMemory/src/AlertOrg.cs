using System.Collections.Concurrent;

namespace CalvoTo.Alerts.Server.DAO.InMemory
{
    /// <summary>
    /// Users of one organisation, keyed by user ID. A user stays only while it holds at least one
    /// connection.
    /// </summary>
    internal class AlertOrg
    {
        public ConcurrentDictionary<string, AlertUser> Users { get; set; }

        public AlertOrg()
        {
            Users = new ConcurrentDictionary<string, AlertUser>();
        }

        public void AddUser(string userID, string connectionId)
        {
            // The first connection creates the user with an empty set, named by its ID. Later
            // calls reuse that entry.
            while (true)
            {
                var user = Users.GetOrAdd(userID, _ => new() { Name = userID, ConnectionIds = [] });

                // HashSet is not thread safe, so we need to lock it. A remove that emptied the user
                // before the lock has dropped it from Users: then the entry is taken again.
                lock (user.ConnectionIds)
                {
                    if (Users.TryGetValue(userID, out var stored) && stored == user)
                    {
                        user.ConnectionIds.Add(connectionId);
                        return;
                    }
                }
            }
        }

        public void RemoveUser(string userID, string connectionId)
        {
            Users.TryGetValue(userID, out var user);

            if (user != null)
            {
                // HashSet is not thread safe, so we need to lock it
                lock (user.ConnectionIds)
                {
                    // Remove connectionId from user
                    user.ConnectionIds.RemoveWhere(cid => cid.Equals(connectionId));
                    // If user has no more connections, remove user
                    if (!user.ConnectionIds.Any())
                    {
                        Users.TryRemove(new KeyValuePair<string, AlertUser>(userID, user));
                    }
                }
            }
        }

        /// <summary>
        /// Joins every user's connections into one list. An organisation with no users gives an
        /// empty list.
        /// </summary>
        public List<string> GetConnectionIDs()
        {
            var ret = new List<string>();
            foreach (var user in Users.Values)
            {
                lock (user.ConnectionIds)
                {
                    ret.AddRange(user.ConnectionIds);
                }
            }
    
            return ret;
        }

        /// <summary>
        /// An unknown user gives an empty list, not an exception. ToList returns a new list rather
        /// than the set itself.
        /// </summary>
        public List<string> GetConnectionIDs(string userId)
        {
            var ret = new List<string>();
            if (Users.TryGetValue(userId, out var user))
            {
                lock (user.ConnectionIds)
                {
                    ret = user.ConnectionIds.ToList();
                }
            }
            return ret;
        }

    }
}
