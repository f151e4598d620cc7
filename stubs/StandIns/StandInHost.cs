// Stand-in host: builds the one loopback web app that carries every stand-in server's routes.
namespace StandIns;

public static class StandInHost
{
    public const string DefaultUrl = "http://127.0.0.1:5090";

    /// <summary>
    /// Binds to 127.0.0.1:5090 unless --urls says otherwise; --DataDir points at another folder
    /// of JSON files than data/ beside the program.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        var app = builder.Build();
        var dataDir = app.Configuration["DataDir"] ?? Path.Combine(AppContext.BaseDirectory, "data");
        Licensing.Map(app);
        TronGrid.Map(app, dataDir);
        Support.Map(app, dataDir);
        UpdateFeed.Map(app, dataDir);
        Telegram.Map(app);
        return app;
    }
}
