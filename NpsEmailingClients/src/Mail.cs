/*
 * Builds an HTML email from a plain-text body and delimited address strings, sends it over SMTP,
 * and reports the outcome as a string instead of throwing. The body is HTML-encoded and wrapped in
 * a Pre block. Each address string has its tabs and line breaks removed and is then split into
 * single recipients. If no host is given, nothing is sent. After a successful send, the
 * attachments are disposed and their files are deleted from disk. Each exception type is turned
 * into the message text that is returned.
 */
using CalvoTo.Advance.Helpers.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;

using System.Text;
using System.Text.RegularExpressions;

namespace NpsEmailingClients
{
    public static class Mail
    {
        /// <summary>
        /// One logger shared by every call of the static class.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(Mail));

        /// <summary>
        /// Returns "Success" or the error text. SSL is used only when bSSL equals 1, and an empty
        /// file means there is no main attachment.
        /// </summary>
        public static string SendEmail(string Host, int Port, string Subject, string Body, string FromAddr, string ToAddr, string sCcAddr, string sBCcAddr, string UserName, string Password, int bSSL, string file, List<string> extraAttachments)
        {
            Logger.Debug("Started sending email");
            MailMessage m = new MailMessage();

            try
            { 
                m.Subject = Subject;
                m.BodyEncoding = Encoding.UTF8;
                m.SubjectEncoding = Encoding.UTF8;
                m.IsBodyHtml = true;
                // The plain text is HTML-encoded, then only CRLF pairs become line breaks, e.g.
                // "a\r\nb" becomes "<Pre>a</br>b</Pre>"; a lone "\n" is left as it is.
                Body = Regex.Replace(WebUtility.HtmlEncode(Body), "\r\n", "</br>");
                Body = "<Pre>" + Body + "</Pre>";
                m.Body = Body;
                // Line breaks and tabs are dropped before splitting, so "a@x\r\n;b@x" yields "a@x"
                // and "b@x" rather than an address containing a break.
                ToAddr = Regex.Replace(ToAddr, @"[\r\n\t]", "");
                FromAddr = Regex.Replace(FromAddr, @"[\r\n\t]", "");
                sCcAddr = Regex.Replace(sCcAddr, @"[\r\n\t]", "");
                sBCcAddr = Regex.Replace(sBCcAddr, @"[\r\n\t]", "");

                // Splits on a comma or semicolon plus any spaces after it, so "a@x, b@x;c@x" gives
                // three entries. A trailing separator leaves an empty entry, which the length
                // checks below skip.
                string[] ToEmails = Regex.Split(ToAddr, "[,;] *");
                string[] CCEmails = Regex.Split(sCcAddr, "[,;] *");
                string[] BCCEmails = Regex.Split(sBCcAddr, "[,;] *");

                foreach (string ToEmail in ToEmails)
                {
                    if (ToEmail.Length > 0)
                    {
                        m.To.Add(ToEmail);
                    }
                }

                foreach (string CcEmail in CCEmails)
                {
                    if (CcEmail.Length > 0)
                    {
                        m.CC.Add(CcEmail);
                    }
                }

                foreach (string BCcEmail in BCCEmails)
                {
                    if (BCcEmail.Length > 0)
                    {
                        m.Bcc.Add(BCcEmail);
                    }
                }

                // MailAddress throws FormatException for a malformed sender, as the recipient Add
                // calls do for malformed recipients; the FormatException handler below returns
                // that message.
                MailAddress fromEmail = new MailAddress(FromAddr);
                m.From = fromEmail;

                // Creating an Attachment from a path that does not exist throws, which lands in
                // the general handler below.
                if (file.CompareTo("") != 0)
                {
                    Attachment data = new Attachment(file);
                    m.Attachments.Add(data);
                }


                foreach (var extraFile in extraAttachments)
                {
                    var attch = new Attachment(extraFile);
                    m.Attachments.Add(attch);
                }

                // With an empty host the message is disposed and a fixed error string is returned,
                // and no attachment file is deleted.
                if (Host.Length > 0)
                {
                    using SmtpClient smtpClient = new SmtpClient(Host, Port)
                    {
                        EnableSsl = bSSL == 1,

                        DeliveryMethod = SmtpDeliveryMethod.Network
                    };

                    if (!string.IsNullOrWhiteSpace(UserName))
                    {
                        smtpClient.Credentials = new NetworkCredential(UserName, Password);
                    }
                    else
                    {
                        // Without a user name, the credentials of the running process are offered
                        // to the server.
                        smtpClient.UseDefaultCredentials = true;
                    }

                    Logger.Debug("Attachments provided: {0}", string.Join(",", m.Attachments.Select(x => x.Name).ToList()));
                    smtpClient.Send(m);
                    // Disposing the attachments releases the file handles they hold, which must
                    // happen before the files can be deleted below.
                    foreach (var data in m.Attachments)
                    {
                        data.Dispose();
                    }

                    // A failed delete is only logged, so the call still returns "Success".
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error trying to delete file " + file, ex);
                        }
                    }

                    foreach (var extraFile in extraAttachments)
                    {
                        if (File.Exists(extraFile))
                        {
                            try
                            {
                                File.Delete(extraFile);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error trying to delete file " + extraFile, ex);
                            }
                        }
                    }
                }
                else
                {
                    m.Dispose();

                    return "SmtpException SMTP Server is not configured";
                }

                m.Dispose();

                return "Success";
            }
            catch (SmtpFailedRecipientsException ex)
            {
                // Joins the message of each failed recipient, ending each with ";", for example
                // "x;y;" for two failures.
                string errorMessage = "";
                for (int i = 0; i < ex.InnerExceptions.Length; i++)
                {
                    errorMessage += ex.InnerExceptions[i].Message + ";";
                }
                m.Dispose();
                Logger.Error(errorMessage, ex);
                return errorMessage;
            }
            catch (SmtpException ex)
            {
                string errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    errorMessage = errorMessage + "    " + ex.InnerException.Message;
                }

                // For STARTTLS errors, the text from "For more information" onward is cut and the
                // rest is trimmed; if that phrase is absent, the message stays whole.
                if (errorMessage.Contains("STARTTLS"))
                {
                    int errorIndex = errorMessage.IndexOf("For more information");
                    errorMessage = errorIndex >= 0 ? errorMessage.Substring(0, errorIndex).Trim() : errorMessage;
                }
                m.Dispose();
                Logger.Error(errorMessage, ex);
                return errorMessage;
            }
            catch (FormatException ex)
            {
                m.Dispose();
                string errorMessage = ex.Message;
                Logger.Error(errorMessage, ex);
                return errorMessage;
            }
            catch (Exception ex)
            {
                // Catches any other failure, such as an unreadable attachment file, and the
                // message is still disposed on this path.
                m.Dispose();
                String errorMessage = ex.Message;
                Logger.Error(errorMessage, ex);
                return errorMessage;
            }

        }
    }
}
