/*
 * Keeps one growing text per log key in memory and also writes each entry to Serilog. Each entry
 * carries a local timestamp, and errors land in the main text prefixed with "ERROR". Debug
 * messages go only to Serilog. Each StringBuilder is locked on its own, so writers to different
 * keys don't block each other.
 */
using System.Collections.Concurrent;
using System.Text;
using BusinessObjects;
using Serilog;

namespace BusinessLogic;

/// <summary>
/// Log texts kept in memory by key, for the dashboard, and written to Serilog as well. Messages
/// without a key go to the "main" log.
/// </summary>
public class WebLogManager : IWebLog
{
    public const string MainKey = "main";
    private static readonly ILogger log = Serilog.Log.ForContext<WebLogManager>();
    private readonly ConcurrentDictionary<string, StringBuilder> logs = new();

    public void Log(string message) => Log(MainKey, message);

    public void Log(string key, string message)
    {
        log.Information("[{Key}] {Message}", key, message);
        // GetOrAdd stores a single builder per key even when two threads race. StringBuilder is
        // not thread-safe, which is why every read and write locks it.
        var text = logs.GetOrAdd(key, _ => new StringBuilder());
        lock (text) text.AppendLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
    }

    public void Error(Exception e) => Error(e.Message, e);

    public void Error(string s) => Error(s, null);

    public void Error(string s, Exception e)
    {
        log.Error(e, "{Message}", s);
        Log(MainKey, "ERROR " + s);
    }

    public string GetAllText() => GetAllText(MainKey);

    public string GetAllText(string key)
    {
        // An unknown key gives an empty string and does not create a log.
        if (!logs.TryGetValue(key, out var text)) return "";
        lock (text) return text.ToString();
    }

    public void ClearLog() => ClearLog(MainKey);

    public void ClearLog(string key)
    {
        if (logs.TryGetValue(key, out var text))
            lock (text) text.Clear();
    }

    public void RemoveLog(string key) => logs.TryRemove(key, out _);

    /// <summary>
    /// ToList takes a snapshot, so callers can enumerate it while other threads add keys.
    /// </summary>
    public IEnumerable<string> GetKeys() => logs.Keys.ToList();

    public void Info(object message) => Log(MainKey, message?.ToString());

    public void Debug(object message) => log.Debug("{Message}", message);
}
