namespace CalvoTo.Alerts.Server.Interfaces
{
    /// <summary>
    /// Processes an alert by e-mail and desktop push, and lists an organisation's connections.
    /// </summary>
    public interface IAlertsProcessor
    {
        List<string> GetConnectionIds(string orgDB);

        void Process(string alertID, string importance, string message, string fromEmail, string subject,
                     string emailNotice, string desktopNotice, string emails, string userGUIDs,
                     string smtpServerName, string smtpPortNum, string smtpUserName, string smtpPassword,
                     string smtpReqSSL, string orgDB);
    }
}
