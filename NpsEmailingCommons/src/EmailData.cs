using System.Text.RegularExpressions;

namespace NpsEmailingCommons
{
    /// <summary>
    /// The parts of an e-mail to send.
    /// </summary>
    public class EmailData
    {
        public string Body { get; set; }
        public string Subject { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Attachment { get; set; }
        public List<string> ExtraAttachments { get; set; }

        /// <summary>
        /// Turns missing values into empty ones and strips CR, LF and tab from the addresses, so
        /// that no line break can reach an address header.
        /// </summary>
        public void SanitizeStrings()
        {
            Body ??= "";
            Subject = Regex.Replace(Subject ?? "", @"[\r\n\t]", "");
            To = Regex.Replace(To ?? "", @"[\r\n\t]", "");
            Cc = Regex.Replace(Cc ?? "", @"[\r\n\t]", "");
            Bcc = Regex.Replace(Bcc ?? "", @"[\r\n\t]", "");
            Attachment ??= "";
            ExtraAttachments ??= new List<string>();
        }
    }
}
