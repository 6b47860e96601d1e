// Stand-in for the app's back end and the money site, on 127.0.0.1:5080 unless --urls says
// otherwise. It reads its data folder (the first argument, default stubs/Server/data) at each
// request: locations.json for /api/locations, rounds.txt for /api/support1, and answers any
// other GET with a small page of the site.
using System.Text.Json;

namespace Garvilix.Stubs.Server
{
    public record Location(int WebId, int TypeId, string Url);

    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "stubs/Server/data";
            var builder = WebApplication.CreateBuilder(args.Where(x => x != data).ToArray());
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} {context.Response.StatusCode}");
            });

            app.MapGet("/api/locations", (int webId) =>
                JsonSerializer.Deserialize<Location[]>(File.ReadAllText(Path.Combine(data, "locations.json")), JsonSerializerOptions.Web)!
                    .Where(x => x.WebId == webId)
                    .Select(x => new { x.TypeId, x.Url }));

            app.MapGet("/api/support1", () =>
            {
                var rounds = File.ReadAllLines(Path.Combine(data, "rounds.txt"))
                    .Where(x => x.Trim() != "")
                    .Select(int.Parse)
                    .ToList();
                return rounds.Distinct().Order().Select(id =>
                {
                    var at = Enumerable.Range(0, rounds.Count).Where(i => rounds[i] == id).ToList();
                    var elapsed = rounds.Count - 1 - at[^1];
                    // The mean distance between consecutive occurrences.
                    var gapAvg = at.Count > 1 ? (double)(at[^1] - at[0]) / (at.Count - 1) : 0;
                    var level = gapAvg > 0 && elapsed >= 2 * gapAvg ? 2 : gapAvg > 0 && elapsed >= gapAvg ? 1 : 0;
                    return new { id, level, elapsed, gapAvg };
                });
            });

            app.MapGet("/{**path}", (HttpRequest request) =>
                Results.Content($"<html><body><h1>Site</h1><p>{request.Path}</p></body></html>", "text/html"));

            app.Run();
        }
    }
}
