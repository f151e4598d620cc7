namespace BusinessObjects;

public class ClaudeRequest
{
    public string Prompt { get; set; }
    /// <summary>
    /// A stale id can come back as ClaudeResponse.SessionExpired, and
    /// SessionStoreExtensions.Remember then evicts the stored id for that tag.
    /// </summary>
    public string SessionId { get; set; }  // resume a previous conversation
    public string Model { get; set; }      // optional model override
    public string FallbackModel { get; set; } // used by claude CLI if primary is overloaded
    /// <summary>
    /// Hard wall clock cap. Carried for legacy DTO compatibility but not forwarded by the
    /// current CLI wrapper — `--print` does not accept a wall-clock timeout flag. Use
    /// <see cref="ActivityTimeoutSeconds"/> for effective hang protection.
    /// </summary>
    public int? TimeoutSeconds { get; set; }
    /// <summary>
    /// Activity-based idle timeout in seconds. While claude-cli is silent on stdout for this long
    /// it's considered hung and the request is aborted. Counter is reset by every chunk of stdout
    /// arriving — long-running runs that are still producing output (e.g. a multi-turn agent
    /// loop emitting <c>stream-json</c> events) are not cut off.
    /// </summary>
    public int? ActivityTimeoutSeconds { get; set; }
    /// <summary>
    /// AllowedTools and DisableTools are independent; nothing in this type keeps them consistent,
    /// so the consumer decides which one wins.
    /// </summary>
    public string[] AllowedTools { get; set; }
    public bool DisableTools { get; set; }
    public bool PersistSession { get; set; }
    public string SymbolKey { get; set; }
    public string LogKey { get; set; }     // Symbol+strategy identifier for file logging
    public string LogPrompt { get; set; }  // Original prompt text for log capture file
}
