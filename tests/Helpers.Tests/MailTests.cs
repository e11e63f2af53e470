/*
 * Tests two mail clients that report results as values rather than by throwing. Mail.SendEmail
 * returns "Success" or an error message and deletes the attachment files only after a delivery. An
 * SmtpSink on a local port captures the sent message for inspection. Office365Client returns
 * numeric status codes for failed authorization and sending.
 */
using CalvoTo.Alerts.Tests;
using NpsEmailingClients;
using NpsEmailingCommons;

namespace Helpers.Tests
{
    public class MailTests
    {
        [Fact]
        public void SendEmailDeliversToCcBccWithAttachmentsAndDeletesThem()
        {
            using var sink = new SmtpSink();
            var dir = Directory.CreateTempSubdirectory().FullName;
            var main = Path.Combine(dir, "report.txt");
            var extra = Path.Combine(dir, "extra.txt");
            File.WriteAllText(main, "main file");
            File.WriteAllText(extra, "extra file");

            // The To list is separated by "; ", and the main file and the extra list are both
            // attached.
            var result = Mail.SendEmail("127.0.0.1", sink.Port, "Monthly", "line1\r\nline2", "from@example.com",
                "to1@example.com; to2@example.com", "cc@example.com", "bcc@example.com", "", "", 0, main, new List<string> { extra });

            Assert.Equal("Success", result);
            var message = Assert.Single(sink.Messages);
            // The two recipients appear comma-joined in the To header.
            Assert.Contains("To: to1@example.com, to2@example.com", message);
            Assert.Contains("Cc: cc@example.com", message);
            // The Bcc address gets the mail but is absent from the captured message.
            Assert.DoesNotContain("bcc@example.com", message);
            Assert.Contains("report.txt", message);
            Assert.Contains("extra.txt", message);
            // After a successful send both attachment files are deleted.
            Assert.False(File.Exists(main));
            Assert.False(File.Exists(extra));
        }

        [Fact]
        public void SendEmailReturnsTheErrorAndKeepsTheFilesOnFailure()
        {
            var file = Path.GetTempFileName();
            // A malformed sender address comes back as the exception's message, not as a thrown
            // exception.
            Assert.Contains("The specified string is not in the form required for an e-mail address.",
                Mail.SendEmail("127.0.0.1", 25, "s", "b", "not an address", "to@example.com", "", "", "", "", 0, "", new List<string>()));

            var unreachable = Mail.SendEmail("127.0.0.1", RunningServerPort(), "s", "b", "from@example.com", "to@example.com", "", "", "", "", 0, file, new List<string>());
            Assert.StartsWith("Failure sending mail.", unreachable);
            // The attachment is kept when sending fails.
            Assert.True(File.Exists(file));

            // An empty host is checked before any connection and gives this fixed text.
            Assert.Equal("SmtpException SMTP Server is not configured",
                Mail.SendEmail("", 25, "s", "b", "from@example.com", "to@example.com", "", "", "", "", 0, "", new List<string>()));
        }

        /// <summary>
        /// Binds port 0 so the system picks a free loopback port, then stops listening, so nothing
        /// accepts connections on the port it returns.
        /// </summary>
        private static int RunningServerPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void Office365FailuresComeBackAsStatusCodes()
        {
            var client = new Office365Client();
            client.SetClientId("00000000-0000-0000-0000-000000000000");
            // With a client id set, authorization fails, while a client with no id at all reports
            // KeyMissing instead.
            Assert.Equal((int)AuthItoken.Status.AuthorizationFailed, client.GetAuthorization());
            Assert.Equal((int)AuthItoken.Status.KeyMissing, new Office365Client().GetAuthorization());

            // An unusable token makes SendMail return SendMailNotPossible, with the optional
            // arguments left null.
            Assert.Equal((int)EmailingStatusCodes.SendMailNotPossible,
                Office365Client.SendMail("no-token", "body", "subject", "to@example.com", null, null, null, null));
        }
    }
}
