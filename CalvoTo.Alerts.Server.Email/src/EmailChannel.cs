/*
 * Adapts the IEmailChannel contract to the static Mail.SendEmail call, and turns any result other
 * than "Success" into an exception.
 */
using CalvoTo.Alerts.Server.Interfaces;
using NpsEmailingClients;

namespace CalvoTo.Alerts.Server.Email
{
    /// <summary>
    /// Sends through the SMTP client of NpsEmailingClients, without copies or attachments.
    /// </summary>
    public class EmailChannel : IEmailChannel
    {
        public void SendEmail(string smtpHost, int smtpPort, string subject, string body, string fromAddress, string[] toAddresses,
                              string smtpUserName, string smtpUserPassword, bool smtpSSL)
        {
            // The recipient array is joined with commas, so two recipients become one string with
            // a comma between them, and the SSL flag is passed as 1 or 0.
            var result = Mail.SendEmail(smtpHost, smtpPort, subject, body, fromAddress, string.Join(",", toAddresses), "", "",
                                        smtpUserName, smtpUserPassword, smtpSSL ? 1 : 0, "", new List<string>());
            if (result != "Success")
            {
                // The text the client returned becomes the exception message.
                throw new InvalidOperationException(result);
            }
        }
    }
}
