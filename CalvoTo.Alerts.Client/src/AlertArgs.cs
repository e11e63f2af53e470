/*
 * Holds one received alert's importance and message, passed to subscribers of the client's alert
 * event.
 */
namespace CalvoTo.Alerts.Client
{
    public class AlertArgs
    {

        public string Importance { get; set; }
        public string Message { get; set; }

        public AlertArgs(string importance, string message)
        {
            this.Importance = importance;
            this.Message = message;
        }
    }
}
