using System.Globalization;
using BusinessObjects.BusinessObjects;
using BusinessLogic.Services.Settings;
using DallaVik;
using Newtonsoft.Json.Linq;
using Quartz;
using Serilog;

namespace BusinessLogic.Services;

/// <summary>
/// Asks the update feed (Updates:FeedUrl) for the latest version and compares it with the running
/// one. The switch and interval are the settings UpdateCheck.Enabled and UpdateCheck.IntervalHours;
/// the last answer is kept in memory.
/// </summary>
public class UpdateCheckService
{
    public const string DefaultFeedUrl = "https://updates.example/api/update/latest";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly ILogger log = Log.ForContext<UpdateCheckService>();

    private readonly SettingsService settings;
    private readonly DateTime startedAt = DateTime.UtcNow;
    private string latestVersion;
    private string downloadUrl;
    private DateTime? lastChecked;
    private string error;

    public UpdateCheckService(SettingsService settings)
    {
        this.settings = settings;
    }

    public static string CurrentVersion => typeof(Program).Assembly.GetName().Version?.ToString(3);

    private bool Enabled => settings.GetValue("UpdateCheck.Enabled") == "true";

    private int IntervalHours => int.Parse(settings.GetValue("UpdateCheck.IntervalHours"), CultureInfo.InvariantCulture);

    public Task<UpdateCheckStatus> Get(CancellationToken ct) => Task.FromResult(Status());

    public async Task<UpdateCheckStatus> Check(CancellationToken ct)
    {
        try
        {
            var feed = JObject.Parse(await Http.GetStringAsync(settings.GetValue("Updates:FeedUrl"), ct));
            latestVersion = feed.Value<string>("version");
            downloadUrl = feed.Value<string>("url");
            error = null;
        }
        catch (Exception ex) when (ex is HttpRequestException or Newtonsoft.Json.JsonException
                                       || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            log.Warning("[Update] check failed: {Message}", ex.Message);
            error = "The update feed could not be read: " + ex.Message;
        }
        lastChecked = DateTime.UtcNow;
        return Status();
    }

    /// <summary>A value left null keeps its setting.</summary>
    public UpdateCheckStatus SaveSettings(bool? enabled, int? intervalHours)
    {
        var changes = new List<SettingChange>();
        if (enabled != null) changes.Add(new SettingChange("UpdateCheck.Enabled", enabled.Value ? "true" : "false"));
        if (intervalHours != null) changes.Add(new SettingChange("UpdateCheck.IntervalHours", intervalHours.Value.ToString(CultureInfo.InvariantCulture)));
        var result = settings.Save(new SettingsSaveRequest(changes));
        if (result.Errors.Count > 0)
            throw new ArgumentException(string.Join(" ", result.Errors.Select(e => $"{e.Key}: {e.Value}")));
        return Status();
    }

    /// <summary>True when latest is a higher version than current; a version that does not parse is never newer.</summary>
    private static bool IsNewer(string latest, string current)
    {
        var a = Parse(latest);
        var b = Parse(current);
        return a != null && b != null && a > b;
    }

    /// <summary>"v1.2" and "1.2.0-beta" both read as 1.2.0.0: missing parts count as 0.</summary>
    private static Version Parse(string text)
    {
        var core = text?.Trim().TrimStart('v', 'V').Split('-', '+')[0];
        if (!Version.TryParse(core, out var v)) return null;
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }

    /// <summary>
    /// Schedules the job that looks every five minutes whether the interval has passed since the
    /// last check (or the start); the switch and interval are read each time, so saved changes apply.
    /// </summary>
    public void Schedule(IScheduler scheduler)
    {
        var job = JobBuilder.Create<UpdateCheckJob>().WithIdentity(UpdateCheckJob.Key).Build();
        var trigger = TriggerBuilder.Create()
            .StartAt(DateTimeOffset.UtcNow.AddMinutes(5))
            .WithSimpleSchedule(s => s.WithIntervalInMinutes(5).RepeatForever())
            .Build();
        scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
    }

    /// <summary>Run by UpdateCheckJob.</summary>
    public Task CheckIfDue(CancellationToken ct) =>
        Enabled && DateTime.UtcNow - (lastChecked ?? startedAt) >= TimeSpan.FromHours(IntervalHours) ? Check(ct) : Task.CompletedTask;

    private UpdateCheckStatus Status() => new()
    {
        Enabled = Enabled,
        IntervalHours = IntervalHours,
        CurrentVersion = CurrentVersion,
        LatestVersion = latestVersion,
        UpdateAvailable = IsNewer(latestVersion, CurrentVersion),
        DownloadUrl = downloadUrl,
        LastChecked = lastChecked,
        Error = error
    };
}
