// Stand-in for the cloud REST API that the updates client reports to (a server that can't be had
// here). POST api/release/download stores the posted JSON report; GET api/release/download lists
// what it stored. Settings: --urls (where it listens) and --DelayMilliseconds (how long it waits
// before answering, to try the client's time limit).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ReleaseApi
{
    public static class ReleaseApiServer
    {
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var reports = new ConcurrentQueue<JsonNode>();
            var delay = app.Configuration.GetValue<int>("DelayMilliseconds");

            app.MapPost("api/release/download", async (HttpRequest request) =>
            {
                await Task.Delay(delay);
                var report = await JsonNode.ParseAsync(request.Body);
                reports.Enqueue(report);
                app.Logger.LogInformation("Stored report: {Report}", report?.ToJsonString());
                return Results.Ok();
            });
            app.MapGet("api/release/download", () => Results.Json(reports.ToArray()));
            return app;
        }

        public static void Main(string[] args)
        {
            Create(args).Run();
        }
    }
}
