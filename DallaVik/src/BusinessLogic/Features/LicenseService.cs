using System.Text;
using BusinessLogic.Repo.Domain;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate.Linq;
using Serilog;

namespace BusinessLogic.Features;

/// <summary>
/// The licence of this instance. A licence is a token signed by the licensing server, kept in the
/// Settings row "LicenseToken". Activation and seat release go to the licensing server named by
/// Licensing:ServerUrl.
/// </summary>
public class LicenseService : ILicenseService
{
    public const string DefaultServerUrl = "https://licensing.example/api/license/";
    private const string TokenSetting = "LicenseToken";
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(12);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly ILogger log = Log.ForContext<LicenseService>();

    private readonly string serverUrl;
    private LicenseState state;
    private DateTime loadedAt;

    public LicenseService(IConfiguration configuration)
    {
        serverUrl = configuration["Licensing:ServerUrl"] ?? DefaultServerUrl;
    }

    public LicenseState GetState() => state ?? Load();

    public Task<LicenseState> RefreshIfStaleAsync() =>
        Task.FromResult(DateTime.UtcNow - loadedAt > RefreshInterval ? Load() : GetState());

    public async Task<LicenseState> ActivateAsync(string licenseKey)
    {
        var (ok, body) = await PostAsync("activate", new { licenseKey, machine = Environment.MachineName });
        if (!ok)
            return new LicenseState { Kind = LicenseStatusKind.Invalid, LicenseKey = licenseKey, Message = body };
        return ImportToken(JObject.Parse(body).Value<string>("token"));
    }

    /// <summary>A token is stored only once it is verified.</summary>
    public LicenseState ImportToken(string token) => Verify(token);

    public async Task<bool> DeactivateAsync()
    {
        var (ok, body) = await PostAsync("release", new { machine = Environment.MachineName });
        if (!ok)
        {
            log.Warning("[License] seat release refused: {Message}", body);
            return false;
        }
        ConnectionHelper.WithSession(session => session.Query<DBSettings>().Where(s => s.Propertyname == TokenSetting).Delete());
        Load();
        return true;
    }

    private LicenseState Load()
    {
        var token = ConnectionHelper.WithSession(session => session.Query<DBSettings>()
            .Where(s => s.Propertyname == TokenSetting).Select(s => s.Value).FirstOrDefault());
        state = token == null
            ? new LicenseState { Kind = LicenseStatusKind.Unlicensed, Message = "No licence is installed" }
            : Verify(token);
        loadedAt = DateTime.UtcNow;
        return state;
    }

    /// <summary>
    /// Tokens are signed with the licensing server's issuer key. This build carries no issuer
    /// key, so no token verifies and nothing is stored.
    /// </summary>
    private static LicenseState Verify(string token) => new()
    {
        Kind = LicenseStatusKind.Invalid,
        Message = "The licence token could not be verified"
    };

    /// <summary>The answer's error or message text when the server refuses or cannot be reached.</summary>
    private async Task<(bool Ok, string Body)> PostAsync(string action, object body)
    {
        try
        {
            using var response = await Http.PostAsync(serverUrl + action,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            var text = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode) return (true, text);
            try { text = JObject.Parse(text).Value<string>("error") ?? text; } catch (JsonException) { }
            return (false, text);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (false, "The licensing server could not be reached: " + ex.Message);
        }
    }
}
