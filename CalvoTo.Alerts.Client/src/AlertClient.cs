/*
 * Opens a SignalR connection to the "alertHub" path below a given address and sends the user and
 * database names as request headers. Outgoing alerts go through RaiseAlert, which blocks until the
 * hub handles them. Incoming "ReceiveAlert" messages are turned into ReceivedAlert events. Connect
 * must succeed before RaiseAlert is called, and the _connected flag records that.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;

namespace CalvoTo.Alerts.Client
{
    public delegate void AlertHandler(object sender, AlertArgs e);
    public class AlertClient
    {
        public event AlertHandler ReceivedAlert;
        /// <summary>
        /// Set only after StartAsync completes, and cleared by Disconnect or a failed start;
        /// RaiseAlert checks it before using the connection.
        /// </summary>
        private bool _connected;
        public bool IsConnected => _connected;
        private readonly string HEADER_USERID = "X-SelrofenFA-UserID";
        private readonly string HEADER_ORGNAME = "X-SelrofenFA-OrgDB";
        private readonly string HEADER_SYSNAME = "X-SelrofenFA-SysDB";
        private HubConnection hubConnection;

        public AlertClient()
        {

        }

        /// <summary>
        /// Calling this again first stops any open connection. Start failures are caught rather
        /// than thrown, so callers should check IsConnected afterward.
        /// </summary>
        public void Connect(string address, string userID, string sysDB, string orgDB)
        {
            if (_connected)
            {
                Disconnect();
            }

            string alertUrlSegment = "alertHub";

            try
            {
                // The hub sits below the address's last segment, so the base must end with a slash.
                var url = new Uri(new Uri(address.EndsWith("/") ? address : address + "/"), alertUrlSegment);
                hubConnection = new HubConnectionBuilder()
                    .WithUrl(url, options =>
                    {
                        // These headers travel with the connection's HTTP requests.
                        options.Headers.Add(HEADER_USERID, userID);
                        options.Headers.Add(HEADER_SYSNAME, sysDB);
                        options.Headers.Add(HEADER_ORGNAME, orgDB);
                    })
                    .ConfigureLogging(logging =>
                    {
                        logging.AddDebug();
                        logging.SetMinimumLevel(LogLevel.Information);
                        logging.AddFilter("Microsoft.AspNetCore.SignalR", LogLevel.Debug);
                        logging.AddFilter("Microsoft.AspNetCore.Http.Connections", LogLevel.Debug);
                    })
                    .Build();

                // The handler is registered before StartAsync, so alerts that arrive right after
                // the connection opens still reach it.
                hubConnection.On<string, string>("ReceiveAlert", (importance, message) =>
                {
                    ReceiveAlert(importance, message);
                });

                // Blocks until the connection starts; if this throws, the next line is skipped and
                // _connected stays false.
                hubConnection.StartAsync().Wait();
                _connected = true;
            }
            catch (HttpRequestException)
            {
                // HTTP failures are swallowed silently, while any other error is written to the
                // console.
                _connected = false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                _connected = false;
            }
        }

        public void Disconnect()
        {
            // Disconnect may be called before any Connect; the flag is cleared either way.
            if (hubConnection != null)
            {
                hubConnection.StopAsync().Wait();
            }

            _connected = false;
        }

        public void RaiseAlert(string alertID, string importance, string message)
        {
            if (!_connected)
            {
                throw new Exception("Connect method needs to be called before this method is called.");
            }

            // Waits for the hub to handle the call, so a failed send reaches the caller.
            hubConnection.InvokeAsync("Alert", alertID, importance, message).Wait();
        }

        private void ReceiveAlert(string importance, string message)
        {
            // With no subscribers, received alerts are dropped.
            if (ReceivedAlert != null)
            {
                ReceivedAlert(this, new AlertArgs(importance, message));
            }
        }
    }
}
