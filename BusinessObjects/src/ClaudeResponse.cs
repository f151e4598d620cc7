namespace BusinessObjects;

public class ClaudeResponse
{
    public string Result { get; set; }
    public string SessionId { get; set; }
    public bool IsError { get; set; }
    public double CostUsd { get; set; }
    public int DurationMs { get; set; }
    public int NumTurns { get; set; }
    public string Model { get; set; }
    /// <summary>
    /// Remember evicts the stored session only when this is set and SessionId is empty; a returned
    /// SessionId takes precedence over expiry.
    /// </summary>
    public bool SessionExpired { get; set; }
    /// <summary>
    /// These four counters are per-run billing totals, so they can exceed the context window.
    /// </summary>
    public int InputTokens { get; set; }
    public int OutputTokens { get; set; }
    public int CacheReadTokens { get; set; }
    public int CacheCreationTokens { get; set; }
    /// <summary>
    /// Current conversation size at the time of the last <c>assistant</c> event in
    /// the stream — equivalent to <c>input_tokens + cache_read_input_tokens</c> for
    /// that final assistant message, which is the canonical "how full is the context
    /// window" signal.  Distinct from <see cref="InputTokens"/>/<see cref="CacheReadTokens"/>
    /// which are SUMMED across every billed assistant event in a multi-turn agentic
    /// run — those accumulate past the model's context window (e.g. 557k input
    /// tokens on a 25-min run) and are cost-billing totals, not context-size totals.
    /// </summary>
    public int LastContextTokens { get; set; }
}
