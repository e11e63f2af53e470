/*
 * Tracks real-time alert connections per organisation and relays alerts within an organisation. On
 * connect, the hub reads user and organisation identifiers from headers of the HTTP request that
 * opened the connection. It registers the connection in the shared connections repository and
 * joins it to a SignalR group named after the organisation. On disconnect, it removes the
 * connection from the repository. Alert broadcasts to the caller's organisation group.
 */
using CalvoTo.Alerts.Server.Repository.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using SignalRSwaggerGen.Attributes;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace CalvoTo.Alerts.Server.SignalR
{
    [SignalRHub]
    public class AlertHub : Hub
    {
        private readonly IAlertConnectionsRepository _alertConnectionsRepository;
        private readonly ILogger<AlertHub> _logger;

        /// <summary>
        /// Header names read by the getters below.
        /// </summary>
        private readonly string HEADER_USERID = "X-SelrofenFA-UserID";
        private readonly string HEADER_ORGNAME = "X-SelrofenFA-OrgDB";
        private readonly string HEADER_SYSNAME = "X-SelrofenFA-SysDB";

        public AlertHub(IAlertConnectionsRepository alertConnectionsRepository, ILogger<AlertHub> logger)
        {
            _alertConnectionsRepository = alertConnectionsRepository;
            _logger = logger;
        }

        public override async Task OnConnectedAsync()
        {
            var UserID = GetUserID();
            var OrgDB = GetOrgDB();
            var SysDB = GetSysDB();
            if (_alertConnectionsRepository is not null)
            {
                _logger.LogInformation("Connecting - User : {UserID} OrgDB - {OrgDB}", UserID, OrgDB);
                // Keyed by organisation, user and connection id, so one user with several open
                // connections gets several entries.
                _alertConnectionsRepository.AddUser(OrgDB, UserID, Context.ConnectionId);
                // Using the organisation header value as the group name is what lets Alert reach
                // every connection of the same organisation.
                await JoinGroup(OrgDB, Context.ConnectionId);
            }

            await base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            var UserID = GetUserID();
            var OrgDB = GetOrgDB();
            if (_alertConnectionsRepository is not null)
            {
                _logger.LogInformation("Disconnectnig - User : {UserID} OrgDB - {OrgDB}", UserID, OrgDB);
                // Mirrors AddUser with the same three keys; SignalR drops the connection's group
                // membership on its own when it ends.
                _alertConnectionsRepository.RemoveUser(OrgDB, UserID, Context.ConnectionId);
            }

            return base.OnDisconnectedAsync(exception);
        }

        public Task Alert(string alertID, string importance, string message)
        {
            // The caller's own connection is in this group, so the caller receives the alert too.
            return Clients.Group(GetOrgDB()).SendAsync("ReceiveAlert", importance, message);
        }

        private string GetUserID()
        {
            // The header's StringValues is converted to a string here; repeated values come back
            // comma-joined.
            return Context.GetHttpContext().Request.Headers[HEADER_USERID];
        }

        private string GetOrgDB()
        {
            return Context.GetHttpContext().Request.Headers[HEADER_ORGNAME];
        }

        private string GetSysDB()
        {
            return Context.GetHttpContext().Request.Headers[HEADER_SYSNAME];
        }

        private async Task JoinGroup(string groupName, string connectionId)
        {
            await Groups.AddToGroupAsync(connectionId, groupName);
        }

        private async Task LeaveGroup(string groupName, string connectionId)
        {
            await Groups.RemoveFromGroupAsync(connectionId, groupName);
        }
    }
}
