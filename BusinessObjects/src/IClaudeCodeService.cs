/*
 * Sends prompts to a Claude Code backend for raw execution and for deal and signal checks. It also
 * offers sends by session or request with optional cancellation, and a restart call.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

public interface IClaudeCodeService
{
    Task<string> ExecuteAsync(string prompt);

    Task<string> CheckDealAsync(string prompt);

    Task<ClaudeResponse> SendAsync(string prompt, string? sessionId = null);

    Task<ClaudeResponse> SendAsync(ClaudeRequest request);

    Task<ClaudeResponse> SendAsync(ClaudeRequest request, CancellationToken cancellationToken);

    Task<ClaudeResponse> CheckSignalAsync(string signalJson);

    Task<ClaudeResponse> RestartBrainAsync();
}
