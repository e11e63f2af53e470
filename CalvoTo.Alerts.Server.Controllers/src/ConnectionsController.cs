/*
 * Serves GET api/Connections/{orgDB} and returns the connection ids that the injected
 * IAlertsProcessor reports for the organisation database name taken from the route.
 */
using CalvoTo.Alerts.Server.Interfaces;
using CalvoTo.Alerts.Server.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ConnectionsController : ControllerBase
    {
        private ILogger<ConnectionsController> logger;
        private IAlertsProcessor alertsProcessor;

        public ConnectionsController(ILogger<ConnectionsController> logger, IAlertsProcessor alertsProcessor)
        {
            this.logger = logger;
            this.alertsProcessor = alertsProcessor;
        }

        [HttpGet("{orgDB}")]
        public IEnumerable<string> Get(string orgDB)
        {
            try
            {
                return alertsProcessor.GetConnectionIds(orgDB);
            }
            catch (Exception ex)
            {
                // Logs the full exception text, then uses a bare throw so the original stack trace
                // is kept and the framework still turns the failure into an error response.
                string message = "Post : Alert Processor code failed : " + ex.ToString();
                logger.LogError(message);
                throw;
            }
        }
    }
}
