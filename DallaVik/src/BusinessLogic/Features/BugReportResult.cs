namespace BusinessLogic.Features;

/// <summary>The filed report's id and URL, or the HTTP status and error to answer with.</summary>
public class BugReportResult
{
    public bool Success { get; set; }

    public int Id { get; set; }

    public string Url { get; set; }

    public int Status { get; set; }

    public string Error { get; set; }
}
