/*
 * Files bug reports and checks the support account against a remote support server, authenticating
 * with a bearer token read from the settings. Both public methods read the token first; when it is
 * empty they answer with an error and send no request. Otherwise they call SendAsync, which builds
 * the URL from the server-URL setting plus a relative path. SendAsync turns every outcome, network
 * failures included, into a status and a JSON object, which the callers map onto
 * SupportAccountState or BugReportResult.
 */
using System.Net.Http.Headers;
using System.Text;
using BusinessLogic.Services.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace BusinessLogic.Features;

/// <summary>
/// Files bug reports at the support server named by Support:ServerUrl, with the support account's
/// token (setting Support.Token).
/// </summary>
public class BugReportService
{
    public const string DefaultServerUrl = "https://support.example/api/support/";
    /// <summary>
    /// One client is shared by every instance. Its 15-second timeout surfaces as
    /// TaskCanceledException, which SendAsync turns into a 502.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly ILogger log = Log.ForContext<BugReportService>();

    private readonly SettingsService settings;

    public BugReportService(SettingsService settings)
    {
        this.settings = settings;
    }

    public async Task<SupportAccountState> GetAccountAsync()
    {
        var token = settings.GetValue("Support.Token");
        if (string.IsNullOrEmpty(token))
            return new SupportAccountState { Error = "No support account is set" };
        var (status, body) = await SendAsync(HttpMethod.Get, "account", token, null);
        // Any status other than 200 leaves Connected false and takes the error from the answer's
        // "error" field, which is null when that field is absent.
        return status == 200
            ? new SupportAccountState { Configured = true, Connected = true, Account = body.Value<string>("name") }
            : new SupportAccountState { Configured = true, Error = body.Value<string>("error") };
    }

    public async Task<BugReportResult> SubmitAsync(string subject, string message)
    {
        // Validation runs before the token check, so a blank subject gives 400 even when no
        // account is set.
        if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(message))
            return new BugReportResult { Status = 400, Error = "A bug report needs a subject and a message" };
        var token = settings.GetValue("Support.Token");
        if (string.IsNullOrEmpty(token))
            return new BugReportResult { Status = 400, Error = "No support account is set" };
        var (status, body) = await SendAsync(HttpMethod.Post, "bugs", token, new { subject, message });
        // Any non-200 answer, including a 4xx from the server, reaches the caller as 502 with the
        // server's error text.
        if (status != 200)
        {
            log.Warning("[Support] bug report not filed: {Error}", body.Value<string>("error"));
            return new BugReportResult { Status = 502, Error = body.Value<string>("error") };
        }
        return new BugReportResult { Success = true, Status = 200, Id = body.Value<int>("id"), Url = body.Value<string>("url") };
    }

    /// <summary>The server's status and JSON answer; an unreachable server or other answer gives 502 with an error.</summary>
    private async Task<(int Status, JObject Body)> SendAsync(HttpMethod method, string path, string token, object body)
    {
        // The path is appended as plain text, so the server URL setting must end with a slash. For
        // example, a base ending "api/support/" plus "bugs" gives "api/support/bugs".
        var request = new HttpRequestMessage(method, settings.GetValue("Support:ServerUrl") + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        try
        {
            using var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // A body that is not JSON becomes a 502 carrying the real status code and the raw
            // text. For example, a 404 page gives "The support server answered 404: " followed by
            // the page.
            try { return ((int)response.StatusCode, JObject.Parse(text)); }
            catch (JsonException) { return (502, new JObject { ["error"] = $"The support server answered {(int)response.StatusCode}: {text}" }); }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (502, new JObject { ["error"] = "The support server could not be reached: " + ex.Message });
        }
    }
}
