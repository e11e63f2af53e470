using System;
using System.Collections.Generic;
using CalvoTo.Alerts.Server.Interfaces;
using CalvoTo.Alerts.Server.Repository.Interfaces;
using CalvoTo.Alerts.Server.SignalR;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.Processor
{
    /// <summary>
    /// The AlertsProcessor class, implements property and function for alert processing.
    /// </summary>
    public sealed class AlertsProcessor : IAlertsProcessor
    {
        private readonly IAlertConnectionsRepository _alertConnectionsRepo;
        private readonly ILogger<AlertsProcessor> _logger;
        private readonly IEmailChannel _emailChannel;
        private readonly IHubContext<AlertHub> _hubContext;

        /// <summary>
        /// Constructor for AlertsProcessor.
        /// </summary>
        /// <param name="logger">>logger - Object of type ILogger<AlertsProcessor></param>
        /// <param name="emailChannel"> - Object of type IEmailChannel for sending emails.</param>
        /// <param name="hubContext"> - Object of SignalR IHubContext type  for sending in-app messages.</param>
        /// <param name="alertConnectionsRepository"> - Object of type AlertConnectionRepository to alert connections list.</param>
        public AlertsProcessor(ILogger<AlertsProcessor> logger,
                               IEmailChannel emailChannel,
                               IHubContext<AlertHub> hubContext,
                               IAlertConnectionsRepository alertConnectionsRepository)
        {
            // Dependencies are stored without null checks; only the hub context is tested before
            // use.
            _logger = logger;
            _emailChannel = emailChannel;
            _hubContext = hubContext;
            _alertConnectionsRepo = alertConnectionsRepository;
        }

        /// <summary>
        /// The GetConnectionIds function retrieves the list of connection ids from the database based on the database(org) name.
        /// </summary>
        /// <param name="orgDB">OrgDB - Input string type parameter</param>
        /// <returns>Function returns the list of connection ids</returns>
        public List<string> GetConnectionIds(string orgDB)
        {
            // Returns the connections for the whole organization database, not for a single user.
            return _alertConnectionsRepo.GetConnectionIds(orgDB);
        }

        /// <summary>
        /// The SendEmail function sends an email and logs the exception when sending fails.
        /// </summary>
        /// <param name="fromAddress">fromAddress - Input string type parameter</param>
        /// <param name="toAddresses">toAddresses - Input string array type parameter</param>
        /// <param name="subject">subject - Input string type parameter</param>
        /// <param name="body">body - Input string type parameter</param>
        /// <param name="smtpHost">smtpHost - Input string type parameter</param>
        /// <param name="smtpPort">smtpPort - Input integer type parameter</param>
        /// <param name="smtpUserName">smtpUserName - Input string type parameter</param>
        /// <param name="smtpUserPassword">smtpUserPassword - Input string type parameter</param>
        /// <param name="smtpSSL">smtpSSL - Input boolean type parameter</param>

        private void SendEmail(string fromAddress, string[] toAddresses, string subject, string body,
                               string smtpHost, int smtpPort, string smtpUserName, string smtpUserPassword, bool smtpSSL)
        {
            // Errors are logged and not rethrown, so a failed email never stops the in-app push
            // that follows in Process.
            try
            {
                _emailChannel.SendEmail(smtpHost, smtpPort, subject, body, fromAddress, toAddresses,
                    smtpUserName, smtpUserPassword, smtpSSL);
            }
            catch (Exception ex)
            {
                var msg = "SendEmail : Email message failed : " + ex.ToString();
                _logger.LogError(ex, msg);
            }
        }

        /// <summary>
        /// The Process function first logs ERROR if alert ID is empty and exits the function.
        /// If alert ID is not empty, the function checks the emailNotice flag and if flag is 1, email is sent to the recipient.
        /// Same process follows for desktopNotice flag to send message via SignalR.
        /// </summary>
        /// <param name="alertID">alertID - Input string type parameter</param>
        /// <param name="importance">importance - Input string type parameter</param>
        /// <param name="message">message - Input string type parameter</param>
        /// <param name="fromEmail">fromEmail - Input string type parameter</param>
        /// <param name="subject">subject - Input string type parameter</param>
        /// <param name="emailNotice">emailNotice - Input string type 1 or 0 parameter</param>
        /// <param name="desktopNotice">desktopNotice - Input string type 1 or 0 parameter</param>
        /// <param name="emails">emails - Input string type parameter</param>
        /// <param name="userGUIDs">userGUIDs - Input string type parameter</param>
        /// <param name="smtpServerName">smtpServerName - Input string type parameter</param>
        /// <param name="smtpPortNum">smtpPortNum - Input string type parameter</param>
        /// <param name="smtpUserName">smtpUserName - Input string type parameter</param>
        /// <param name="smtpPassword">smtpPassword - Input string type parameter</param>
        /// <param name="smtpReqSSL">smtpReqSSL - Input string type 1 or 0 parameter</param>
        /// <param name="orgDB">orgDB - Input string type parameter</param>

        public void Process(string alertID, string importance, string message, string fromEmail, string subject,
                            string emailNotice, string desktopNotice, string emails, string userGUIDs,
                            string smtpServerName, string smtpPortNum, string smtpUserName, string smtpPassword,
                            string smtpReqSSL, string orgDB)
        {
            //validate the inputs
            if (string.IsNullOrWhiteSpace(alertID))
            {
                _logger.LogError("Process : Alert cannot be processed because id is empty.");
                return;
            }

            // Each flag must equal "1" exactly; "0", null or any other value skips that channel.
            // Email always runs before the in-app push.
            if (emailNotice == "1")
            {
                // Recipients are split on commas only, so spaces around an address stay part of
                // it.
                var emailList = emails.Split(',');

                if (emailList.Length > 0)
                {
                    // Only "1" turns SSL on; any other value sends without it. No port gives 0, the
                    // SMTP default; a port that is not a number fails this e-mail only.
                    var smtpSSL = smtpReqSSL == "1";
                    if (int.TryParse(smtpPortNum, out var smtpPort) || smtpPortNum == null)
                    {
                        SendEmail(fromEmail, emailList, subject, message, smtpServerName,
                                  smtpPort, smtpUserName, smtpPassword, smtpSSL);
                    }
                    else
                    {
                        _logger.LogError("SendEmail : Email message failed : SMTP port {SmtpPortNum} is not a number", smtpPortNum);
                    }
                }
            }

            if (desktopNotice == "1")
            {
                // Any error while looking up connections or sending is logged here and ends Process
                // without rethrowing it.
                try
                {
                    if (_hubContext != null)
                    {
                        var userIds = userGUIDs.Split(',');
                        var connIDs = new List<string>();

                        // Connection ids from every listed user are gathered into one list so a
                        // single send reaches them all, and a user with several open sessions gets
                        // the alert on each one.
                        foreach (var userID in userIds)
                        {
                            // This lookup is scoped to both the organization database and one
                            // user.
                            var userConIds = _alertConnectionsRepo.GetConnectionIds(orgDB, userID);

                            // A user with no open session is skipped, and if no user has one,
                            // nothing is sent or logged.
                            if (userConIds != null && userConIds.Count > 0)
                            {
                                connIDs.AddRange(userConIds);
                            }
                        }

                        if (connIDs != null && connIDs.Count > 0)
                        {
                            _logger.LogDebug("Sending Alert {AlertID} to {OrgDB}", alertID, orgDB);

                            // The client must register a handler named ReceiveAlert that takes the
                            // importance first and the message second; renaming either side stops
                            // delivery without an error here.
                            _hubContext.Clients.Clients(connIDs).SendAsync("ReceiveAlert", importance, message).GetAwaiter().GetResult();
                        }
                    }
                }
                catch (Exception e)
                {
                    var msg = "Process : InApp notification failed - " + e.ToString();
                    _logger.LogError(e, msg);
                }
            }
        }
    }
}
