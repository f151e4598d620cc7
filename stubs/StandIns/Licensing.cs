// Stand-in for the licensing server: it refuses every activation, validation and seat release.
// Not the real server; it holds no licences and issues no tokens.
namespace StandIns;

public static class Licensing
{
    public static void Map(WebApplication app)
    {
        foreach (var action in new[] { "activate", "validate", "release" })
            app.MapPost("/api/license/" + action, () => Results.Json(
                new { error = $"The licensing stand-in refuses every {action} request" }, statusCode: 403));
    }
}
