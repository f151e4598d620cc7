/*
 * Runs analysis requests asynchronously with cancellation and resets sessions, optionally for one
 * bot id.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

public interface IAnalysisRunner
{
    Task<ClaudeResponse> RunAsync(AnalysisRequest request, CancellationToken ct = default);

    int ResetSessions(int? botId = null);
}
