/*
 * Holds one alert's message, recipients, notice flags and SMTP settings as nullable strings, with
 * no logic or validation of its own.
 */
namespace CalvoTo.Alerts.Server.Models
{
    public class AlertData
    {
        public string? AlertID { get; set; }
        public string? SysDB { get; set; }
        public string? OrgDB { get; set; }
        public string? Importance { get; set; }
        public string? Message { get; set; }
        public string? FromEmail { get; set; }
        public string? Subject { get; set; }
        public string? EmailNotice { get; set; }
        public string? DesktopNotice { get; set; }
        public string? Emails { get; set; }
        public string? UserGUIDs { get; set; }
        public string? SMTPServerName { get; set; }
        /// <summary>
        /// The port and the SSL flag are held as text, so nothing here ensures they are numeric or
        /// boolean.
        /// </summary>
        public string? SMTPPortNum { get; set; }
        public string? SMTPUserName { get; set; }
        public string? SMTPPassword { get; set; }
        public string? SMTPReqSSL { get; set; }
    }
}
