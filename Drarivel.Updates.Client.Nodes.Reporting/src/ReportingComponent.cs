/*
 * Sends installation reports and other REST calls to a configured cloud host over HTTP. WakeUp
 * must run before any request: it copies the REST host from the system parameters into
 * RestConfiguration, which PrepareUrl reads to build every URL. ReportInstallation serializes a
 * report to JSON, posts it through RequestServerPost on a thread-pool task and blocks for up to
 * the given timeout. GET and POST share the one HttpClient created in the constructor and throw on
 * a non-success status code.
 */
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Exceptions;
using Drarivel.Updates.Client.Domain.Parameters;
using Drarivel.Updates.Client.Domain.Reporting;
using Drarivel.Updates.Client.Serialization.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Drarivel.Updates.Client.Nodes.Reporting
{
    public class ReportingComponent : IReportingComponent, IMediatorComponent
    {
        public RestConfiguration RestConfiguration { get; private set; } 

        private CloudParameters parameters;

        private HttpClient client;

        public ReportingComponent()
        {
            client = new HttpClient();
        }

        public void ReportInstallation(InstallationReport report, int timeoutMilliSeconds)
        {
            var task = Task.Run( async () => await RequestServerPost("api/release/download", JsonFormatter.SerializeObject(report, false)));

            try
            {
                // Wait returns false once the timeout elapses; a failed request instead surfaces
                // here as an AggregateException.
                if (!task.Wait(timeoutMilliSeconds))
                {
                    throw new TimeoutRequestException(string.Format("The report request time has excedeed the time limit of {0} milliseconds.", timeoutMilliSeconds));
                }
            }
            catch (AggregateException exception)
            {
                // Unwraps the AggregateException so callers see the underlying error, such as the
                // HttpRequestException from EnsureSuccessStatusCode.
                throw exception.InnerException;
            }
        }

        private async Task AsyncReportInstallation(InstallationReport report)
        {
            await RequestServerPost("api/release/download", JsonFormatter.SerializeObject(report, false)).ConfigureAwait(false);
        }

        public async Task<string> RequestServerGet(string relativeUrl, Dictionary<string, string> urlParameters = null)
        {
            var url = PrepareUrl(relativeUrl, urlParameters);
            var response = await client.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public async Task<string> RequestServerPost(string relativeUrl, string jsonBody = null, Dictionary<string, string> urlParameters = null)
        {
            var url = PrepareUrl(relativeUrl, urlParameters);
            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        private string PrepareUrl(string relativeUrl, Dictionary<string, string> urlParameters)
        {
            UriBuilder builder = new UriBuilder(RestConfiguration.Host + "/" + relativeUrl);

            // Parsing the builder's query keeps any parameters already written into relativeUrl.
            var query  = HttpUtility.ParseQueryString(builder.Query);

            if (urlParameters != null)
            {
                foreach(KeyValuePair<string ,string> parameter in urlParameters)
                {
                    // The indexer replaces a value whose key is already in the query instead of
                    // adding a second entry.
                    query[parameter.Key] = parameter.Value;
                }
            }

            // The collection's ToString URL-encodes the keys and values.
            builder.Query = query.ToString();

            return builder.ToString();
        }

        public void Shutdown()
        {
        }

        public void WakeUp(IMediator mediator, SystemParameters configuration)
        {
            // RestConfiguration is rebuilt from the cloud parameters on each WakeUp call.
            parameters = configuration.Cloud;
            RestConfiguration = new RestConfiguration()
            {
                Host = parameters.RestApiHost
            };
        }

        public void AllComponentsHaveWakenUp()
        {
        }
    }
}
