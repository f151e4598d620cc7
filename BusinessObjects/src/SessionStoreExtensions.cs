/*
 * Keeps a session store in step with a Claude response.
 */
namespace BusinessObjects;

public static class SessionStoreExtensions
{
    /// <summary>
    /// Stores a returned session id under the tag; with no id, evicts the tag only if the session
    /// expired. A null store or null response does nothing.
    /// </summary>
    public static void Remember(this ISessionStore sessions, string tag, ClaudeResponse response)
    {
        if (sessions == null) return;
        if (response == null) return;
        if (!string.IsNullOrEmpty(response.SessionId))
        {
            sessions.Set(tag, response.SessionId);
        }
        else if (response.SessionExpired)
        {
            sessions.Evict(tag);
        }
    }
}
