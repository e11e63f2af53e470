/*
 * Exposes the api/Alerts endpoints: two GET actions that build fixed AlertData records in memory,
 * and a POST that passes the submitted alert to the injected IAlertsProcessor on a thread-pool
 * task. The POST answers before processing runs, so the client learns nothing about delivery, and
 * any failure only reaches the log. Both fields are set once by dependency injection and are read
 * by the background task after the request has ended.
 */
using CalvoTo.Alerts.Server.Interfaces;
using CalvoTo.Alerts.Server.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.Controllers
{
    [ApiController]    
    [Route("api/[controller]")]
    public class AlertsController : ControllerBase
    {
        private ILogger<AlertsController> logger;
        private IAlertsProcessor alertsProcessor;

        /// <summary>
        /// Called by the framework for each request, with the services taken from the
        /// dependency-injection container.
        /// </summary>
        public AlertsController(ILogger<AlertsController> logger, IAlertsProcessor alertsProcessor)
        {
            this.logger = logger;
            this.alertsProcessor = alertsProcessor;            
        }

        [HttpGet()]
        public IEnumerable<AlertData> Get()
        {
            // Three sample alerts, one for each importance level (High, Medium and Low), all with
            // the same database names.
            IEnumerable<AlertData> alerts = new AlertData[] {
                new AlertData { AlertID = "TestAlert1", OrgDB = "OrgDB", SysDB = "SysDB", Importance = "High", Message = "TestAlert1 - Alert Message"},
                new AlertData { AlertID = "TestAlert2", OrgDB = "OrgDB", SysDB = "SysDB", Importance = "Medium", Message = "TestAlert2 - Alert Message"},
                new AlertData { AlertID = "TestAlert3", OrgDB = "OrgDB", SysDB = "SysDB", Importance = "Low", Message = "TestAlert3 - Alert Message"}
            };

            return alerts;
        }

        [HttpGet("{id}")]
        public AlertData Get(int id)
        {
            return new AlertData { AlertID = "TestAlert", OrgDB = "OrgDB", SysDB = "SysDB", Importance = "High", Message = "TestAlert - Alert Message" };
        }

        [HttpPost]
        public IActionResult Post(AlertData alertData)
        {
            // Start the task but do not wait for it to finish.  Returns HTTP 200
            Task.Run(() => {
                // Nothing awaits this task, so an exception would go unobserved; catching it here
                // records it through the logger instead.
                try
                {
                    alertsProcessor.Process(alertData.AlertID, alertData.Importance, alertData.Message, alertData.FromEmail, alertData.Subject, alertData.EmailNotice, alertData.DesktopNotice, alertData.Emails, alertData.UserGUIDs, alertData.SMTPServerName, alertData.SMTPPortNum, alertData.SMTPUserName, alertData.SMTPPassword, alertData.SMTPReqSSL, alertData.OrgDB);
                }
                catch (Exception ex)
                {
                    string message = "Post : Alert Processor code failed : " + ex.ToString();
                    logger.LogError(ex, message);
                }
            });

            return Ok();
        }
     }
}
