/*
 * Gets a delegated Microsoft Graph access token through an interactive browser sign-in and sends
 * mail through the signed-in user's Graph sendMail call. An instance is used for sign-in:
 * SetClientId, then GetAuthorization, which stores the token that GetAccessToken and
 * GetTokenExpiration read afterwards. Sending is static and takes the token as a string. It
 * gathers the fields into EmailData, sanitizes them, and builds a Graph Message with
 * semicolon-separated recipients and file attachments read fully into memory. It then posts the
 * message, blocking until the asynchronous call ends. Results are returned as ints taken from the
 * status enums, and TokenProvider feeds the fixed token to the Graph client.
 */
using CalvoTo.Advance.Helpers.Logger;
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Kiota.Abstractions.Authentication;
using NpsEmailingCommons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NpsEmailingClients
{
    public class Office365Client
    {
        /// <summary>
        /// The multi-tenant "common" authority, so the sign-in is not bound to a single tenant.
        /// </summary>
        private static readonly string AuthTenant = "common";
        /// <summary>
        /// mail.send is the delegated permission that the sendMail call below needs.
        /// </summary>
        private static readonly string[] GraphUserScopes = { "user.read", "mail.send" };
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(Office365Client));

        private string ClientId;

        /// <summary>
        /// Assigned only when GetAuthorization succeeds.
        /// </summary>
        private AccessToken AccessToken { get; set; }

        public void SetClientId(string clientId)
        {
            ClientId = clientId;
        }
 
        /// <summary>
        /// Opens a browser and blocks until the user finishes or the sign-in fails, and returns an
        /// AuthItoken.Status value as an int.
        /// </summary>
        public int GetAuthorization()
        {
            // An id that was never set is passed as empty, so that the sign-in fails as KeyMissing.
            var interactiveBrowserCredential = new InteractiveBrowserCredential(AuthTenant, ClientId ?? string.Empty);
            var tokenRequestContext = new TokenRequestContext(GraphUserScopes);
            try
            {
                AccessToken = interactiveBrowserCredential.GetToken(tokenRequestContext);
                return (int)NpsEmailingCommons.AuthItoken.Status.StatusOK;
            }
            catch (AuthenticationFailedException e)
            {
                // Tells a missing client id apart from a sign-in that failed with an id present.
                if (ClientId.IsNullOrEmpty())
                {
                    Logger.Error("Office 365 is not setup");
                    return (int)NpsEmailingCommons.AuthItoken.Status.KeyMissing;
                }

                // Only the first five characters of the id are logged.
                Logger.Info($"Office 365 Key: {ClientId.Substring(0, 5)}...");
                Logger.Error("Office 365 authentication failed", e);
                return (int)NpsEmailingCommons.AuthItoken.Status.AuthorizationFailed;
            }
            catch (Exception e)
            {
                Logger.Error("Office 365 undefined error", e);
                return (int)NpsEmailingCommons.AuthItoken.Status.UndefinedError;
            }
        }

        /// <summary>
        /// Needs no instance or prior sign-in, because the caller supplies the token, and returns
        /// an EmailingStatusCodes value as an int.
        /// </summary>
        public static int SendMail(string token, string body, string subject, string to, string cc, string bcc, string attachment, List<string> extraAttachments)
        {
            var emailData = new EmailData()
            {
                Body = body,
                Subject = subject,
                To = to,
                Cc = cc,
                Bcc = bcc,
                Attachment = attachment,
                ExtraAttachments = extraAttachments
            };
            emailData.SanitizeStrings();
            var message = BuildMessage(emailData);
            if(message != null)
            {
                // .Result blocks until the send finishes; failures are caught inside the async
                // method, so a code comes back rather than an exception.
                return (int)SendMail(token, message).Result;
            }
            Logger.Error("Office 365: Email object could not be parsed");
            return (int)EmailingStatusCodes.SendMailNullMessage;
        }

        private static async Task<EmailingStatusCodes> SendMail(string token, Message message)
        {
            // A new client is built for each send with the given token, and there is no refresh,
            // so an expired token makes the send fail.
            var client = new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(new TokenProvider(token)));

            var mail = new Microsoft.Graph.Me.SendMail.SendMailPostRequestBody
            {
                Message = message,
                //DO NOT Automatically Add Message to Sent Items
                SaveToSentItems = false
            };
            try
            { 
                await client.Me.SendMail.PostAsync(mail);
            }
            catch(Exception e)
            {
                Logger.Error("Office 365 Mail was not sent", e);
                // Only whether a token was present is logged, never the token itself.
                Logger.Debug("Token was " + (string.IsNullOrEmpty(token) ? "empty" : "provided"));
                return EmailingStatusCodes.SendMailNotPossible;
            }
            return EmailingStatusCodes.Success;
        }

        private static Message BuildMessage(EmailData emailData)
        {
            // The body is passed through as HTML content without the encoding that the SMTP path
            // applies.
            var message = new Message
            {
                Subject = emailData.Subject,

                Body = new ItemBody
                {
                    Content = emailData.Body,
                    ContentType = BodyType.Html,
                },

                ToRecipients = GetRecipientsList(emailData.To),
                CcRecipients = GetRecipientsList(emailData.Cc),
                BccRecipients = GetRecipientsList(emailData.Bcc),
                Attachments = GetAttachments(emailData.Attachment, emailData.ExtraAttachments)
            };
            Logger.Debug("Attachments provided: ", message.Attachments.ToString());

            return message;
        }

        private static List<Recipient> GetRecipientsList(string recipients)
        {
            var recipientsList = new List<Recipient>();
            // Only ";" separates addresses here, so "a@x;;b@x" gives two recipients after the
            // empty entry is removed.
            var recipientelist = recipients.Split(';').ToList();
            recipientelist = recipientelist.Where(x => !string.IsNullOrEmpty(x)).ToList();

            if (recipientelist.Any())
            {
                foreach (var recipient in recipientelist)
                {
                    recipientsList.Add(GetRecipient(recipient));
                }
            }
            return recipientsList;
        }

        private static Recipient GetRecipient(string emailAddress)
        {
            return new Recipient
            {
                EmailAddress = new EmailAddress
                {
                    Address = emailAddress.Trim()
                }
            };
        }

        /// <summary>
        /// The main path comes first and the extra paths follow in their given order; empty or
        /// unreadable paths add nothing.
        /// </summary>
        private static List<Microsoft.Graph.Models.Attachment> GetAttachments(string filePath, List<string> extraFilePaths)
        {
            var attachmentsList = new List<Microsoft.Graph.Models.Attachment>();
            AddFileAttachment(attachmentsList, filePath);
            foreach (var extraFilePath in extraFilePaths)
            {
                AddFileAttachment(attachmentsList, extraFilePath);
            }
            return attachmentsList;
        }

        /// <summary>
        /// Any read error gives null, which makes AddFileAttachment leave that file out.
        /// </summary>
        private static byte[] GetFileContentByName(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch
            {
                return null;
            }
        }

        private static void AddFileAttachment(List<Microsoft.Graph.Models.Attachment> list, string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                byte[] fileContent = GetFileContentByName(filePath);
                if(fileContent != null)
                {
                    // The attachment keeps only the file name, with no directory, and holds the
                    // whole file content in memory.
                    var fileAttachment = new FileAttachment
                    {
                        Name = Path.GetFileName(filePath),
                        ContentBytes = fileContent
                    };

                    if (fileAttachment != null)
                    {
                        list.Add(fileAttachment);
                    }
                }
            }
        }

        /// <summary>
        /// Valid only after GetAuthorization has succeeded.
        /// </summary>
        public string GetAccessToken()
        {
            return AccessToken.Token;
        }

        /// <summary>
        /// The expiry, in local time, as an OLE Automation date, where the whole part counts days
        /// and the fraction is the time of day, formatted with the current culture.
        /// </summary>
        public string GetTokenExpiration()
        {
            //sample token expiration - 44428.964642881944
            return AccessToken.ExpiresOn.LocalDateTime.ToOADate().ToString();
        }
    }

    /// <summary>
    /// Gives the Graph bearer authentication provider the same fixed token for every request,
    /// whatever the URI.
    /// </summary>
    public class TokenProvider : IAccessTokenProvider
    {
        private readonly string Token;

        public AllowedHostsValidator AllowedHostsValidator { get; }

        public TokenProvider(string token)
        {
            Token = token;
        }

        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = default, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Token);
        }
    }

}
