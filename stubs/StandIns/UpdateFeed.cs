// Stand-in for the update feed: answers the latest version from data/update.json. Not the real feed.
namespace StandIns;

public static class UpdateFeed
{
    public static void Map(WebApplication app, string dataDir) =>
        app.MapGet("/api/update/latest", () => Results.Text(File.ReadAllText(Path.Combine(dataDir, "update.json")), "application/json"));
}
