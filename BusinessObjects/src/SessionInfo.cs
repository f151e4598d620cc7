using System;

namespace BusinessObjects;

/// <summary>
/// Serialized per-symbol session record. The CLI-issued <c>SessionId</c> stays at
/// the top level (consumed by every other footer/observability code path), and the
/// rest nests under <c>Digest</c> — the bot's own runtime memo, populated only by
/// strategies that opt in (e.g. claude-v2). Wire format is the full Base64 snapshot
/// of the dict passed to the analyser; older bytes lacking <c>Digest</c>
/// deserialize cleanly with <c>Digest = null</c>.
/// </summary>
public class SessionInfo
{
    public string SessionId { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public DateTime? LastErrorUtc { get; set; }
    public DateTime? LastRunUtc { get; set; }
    public string BrokerDay { get; set; }
    /// <summary>
    /// This is context size, not a billing total summed over the run.
    /// </summary>
    public int LastContextTokens { get; set; }
    public int RunCount { get; set; }
    /// <summary>
    /// Digest stays null for older records that lack it and for strategies that never opt in, so
    /// readers must handle null.
    /// </summary>
    public string Digest { get; set; }
}
