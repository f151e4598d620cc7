// Stand-in for the support server: the account probe and bug-report filing. Not the real server;
// its accounts are the ones in data/support.json, and the reports it files live only in memory.
using System.Text.Json.Nodes;

namespace StandIns;

public static class Support
{
    public record BugReport(int Id, string Account, string Subject, string Message);

    private static readonly List<BugReport> Reports = new();

    public static void Map(WebApplication app, string dataDir)
    {
        // The account whose token the Authorization header carries, or null.
        string Account(HttpRequest request)
        {
            var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "support.json")))!["accounts"]!.AsArray();
            return accounts.FirstOrDefault(a => (string)a!["token"] == token)?["name"]?.GetValue<string>();
        }

        app.MapGet("/api/support/account", (HttpRequest request) =>
            Account(request) is { } name ? Results.Json(new { name }) : Results.Json(new { error = "Unknown support account" }, statusCode: 401));

        app.MapPost("/api/support/bugs", (HttpRequest request, BugReport body) =>
        {
            if (Account(request) is not { } name) return Results.Json(new { error = "Unknown support account" }, statusCode: 401);
            if (string.IsNullOrWhiteSpace(body?.Subject) || string.IsNullOrWhiteSpace(body.Message))
                return Results.Json(new { error = "A report needs a subject and a message" }, statusCode: 400);
            BugReport report;
            lock (Reports)
            {
                report = body with { Id = Reports.Count + 1, Account = name };
                Reports.Add(report);
            }
            return Results.Json(new { id = report.Id, url = $"{request.Scheme}://{request.Host}/api/support/bugs/{report.Id}" });
        });

        app.MapGet("/api/support/bugs/{id:int}", (int id) =>
        {
            lock (Reports)
                return Reports.FirstOrDefault(r => r.Id == id) is { } report ? Results.Json(report) : Results.NotFound();
        });
    }
}
