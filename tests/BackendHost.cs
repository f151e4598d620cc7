using System.Net.Http.Headers;
using DallaVik;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace Tests;

/// <summary>
/// One back end for the whole run, on a real loopback port with a temporary database, and the
/// stand-in servers beside it. The back end keeps process-wide state, so only one is hosted.
/// </summary>
public sealed class BackendHost : IAsyncLifetime
{
    public const string Admin = "admin@dallavik.local";

    public WebApplication StandIns { get; private set; }
    public string StandInUrl { get; private set; }
    public WebApplicationFactory<DallaVik.Program> Factory { get; private set; }
    public HttpClient Client { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port; the bound address can only be read from Urls after
        // StartAsync.
        StandIns = StandInHost.Build(["--urls", "http://127.0.0.1:0"]);
        await StandIns.StartAsync();
        // The trailing slash lets the configuration below append relative paths; the Telegram
        // entry trims it off again.
        StandInUrl = StandIns.Urls.First() + "/";
        var data = Directory.CreateTempSubdirectory("dallavik-test").FullName;
        Factory = new WebApplicationFactory<DallaVik.Program>().WithWebHostBuilder(web => web.ConfigureAppConfiguration(config =>
            config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Database"] = Path.Combine(data, "test.db"),
                ["Support:ServerUrl"] = StandInUrl + "api/support/",
                ["Updates:FeedUrl"] = StandInUrl + "api/update/latest",
                ["EnableAlerts"] = "true",
                ["Messaging:Port"] = "0",
                ["Messaging:LocalPort"] = "0",
                ["Telegram:ApiUrl"] = StandInUrl.TrimEnd('/'),
                ["Licensing:ServerUrl"] = StandInUrl + "api/license/"
            })));
        // UseKestrel has to come before StartServer, so that the back end listens on a real socket
        // instead of the in-memory test server.
        Factory.UseKestrel(0);
        Factory.StartServer();
        Client = Factory.CreateClient();
        // Polls every 50 ms for at most 600 rounds, about 30 seconds, and fails with the phase it
        // last reached.
        for (var i = 0; StartupStatus.Current.Phase != "ready"; i++)
        {
            Assert.True(i < 600, "the back end did not get ready: " + StartupStatus.Current.Phase);
            await Task.Delay(50);
        }
    }

    public async Task<string> TokenAsync(string user = Admin, string password = "test")
    {
        var response = await Client.PostAsync("/api/token", Json(new { UserName = user, Password = password }));
        response.EnsureSuccessStatusCode();
        return JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>("access_token");
    }

    /// <summary>A request signed in as the seeded administrator, or with the given token.</summary>
    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object body = null, string token = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body == null ? null : Json(body) };
        // When no token is given, each call first signs in again as the administrator, which costs
        // one extra request.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token ?? await TokenAsync());
        return await Client.SendAsync(request);
    }

    public static StringContent Json(object body) =>
        new(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");

    public static async Task<JToken> ReadAsync(HttpResponseMessage response) =>
        JToken.Parse(await response.Content.ReadAsStringAsync());

    public async Task DisposeAsync()
    {
        await Factory.DisposeAsync();
        await StandIns.DisposeAsync();
    }
}

/// <summary>
/// xUnit creates a single BackendHost for every class marked [Collection("backend")] and passes it
/// to their constructors.
/// </summary>
[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendHost>
{
}
