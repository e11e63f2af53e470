namespace CalvoTo.Alerts.Server.Interfaces
{
    /// <summary>
    /// Sends an e-mail; a failure is thrown to the caller.
    /// </summary>
    public interface IEmailChannel
    {
        void SendEmail(string smtpHost, int smtpPort, string subject, string body, string fromAddress, string[] toAddresses,
                       string smtpUserName, string smtpUserPassword, bool smtpSSL);
    }
}
