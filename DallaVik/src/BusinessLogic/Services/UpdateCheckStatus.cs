/*
 * Built fresh by UpdateCheckService on each read, check or settings save; nothing is stored here.
 */
namespace BusinessLogic.Services;

/// <summary>The update-check settings and what the last check found.</summary>
public class UpdateCheckStatus
{
    public bool Enabled { get; set; }

    public int IntervalHours { get; set; }

    public string CurrentVersion { get; set; }

    public string LatestVersion { get; set; }

    /// <summary>
    /// False when either version does not parse.
    /// </summary>
    public bool UpdateAvailable { get; set; }

    public string DownloadUrl { get; set; }

    /// <summary>
    /// UTC time of the last attempt, successful or not; null before the first.
    /// </summary>
    public DateTime? LastChecked { get; set; }

    public string Error { get; set; }
}
