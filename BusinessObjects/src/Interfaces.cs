using System;
using System.Threading.Channels;
using BusinessObjects.BusinessObjects;

namespace BusinessObjects
{
    /// <summary>
    /// One queued trigger-and-analyse task.  Carries everything the worker
    /// needs to render the prompt: which bot, which symbol/timeframe, which
    /// strategy, and where the trigger came from (for log attribution).
    /// </summary>
    public sealed class AnalysisRequest
    {
        /// <summary>
        /// TryClaimInFlight and MarkCompleted take BotId together with Strategy, so the pair used
        /// to claim a slot must be the same pair used to release it.
        /// </summary>
        public int BotId { get; init; }
        /// <summary>
        /// null! only silences nullable warnings. Nothing forces an initializer to set Symbol,
        /// Strategy or Source, so a request built without them still carries null at runtime.
        /// Because every member is init-only, the values cannot change after the request is queued,
        /// and the producer and the worker see the same request.
        /// </summary>
        public string Symbol { get; init; } = null!;
        /// <summary>
        /// Strategy picks the per-strategy channel: Enqueue routes on it, and only the worker
        /// reading ReaderFor with the same strategy receives the request. Back-pressure is counted
        /// per strategy, so a full queue for one strategy does not block the others.
        /// </summary>
        public string Strategy { get; init; } = null!;
        /// <summary>
        /// Source is carried only for log attribution and plays no part in routing or claiming.
        /// </summary>
        public string Source { get; init; } = null!;
        /// <summary>
        /// Model is the only member annotated as nullable, so leaving it unset is expected, unlike
        /// the three string members above.
        /// </summary>
        public string? Model { get; init; }
        /// <summary>
        /// This timestamp is not stamped automatically. If the producer omits it, it stays
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime EnqueuedAtUtc { get; init; }
    }

    /// <summary>
    /// Process-singleton dispatcher for the trigger-and-analyse pipeline.
    /// One <see cref="System.Threading.Channels.Channel{T}"/> per strategy
    /// keeps the queue bounded (no Hangfire backlog explosion under burst
    /// load), gives accurate per-strategy queue depth for monitoring, and
    /// removes the EF-Core / Hangfire-storage dependency for what is fundamentally
    /// an in-memory operation.
    ///
    /// Persistence is intentionally not handled here: any analysis written
    /// by a worker is stored from inside the worker — a request that is
    /// in-flight when the process crashes is simply lost, on the grounds
    /// that the trigger engine will re-fire it on its next match-check
    /// once a fresh bar lands.
    /// </summary>
    public interface IAnalysisScheduler
    {
        /// <summary>
        /// Try to enqueue a request for the given strategy.  Returns
        /// <c>false</c> when the per-strategy queue is at capacity (back-
        /// pressure) — the caller may retry later or drop the request,
        /// since the trigger engine will re-fire on the next match-check.
        /// </summary>
        bool Enqueue(AnalysisRequest request);

        /// <summary>
        /// Atomically claim the per-bot in-flight slot.  Returns <c>false</c>
        /// when an analysis for the same bot is already running on a
        /// different worker — non-re-entrancy guarantee.  On a successful
        /// claim the caller <b>must</b> run its worker in a
        /// <c>try/finally</c> and call
        /// <see cref="MarkCompleted(int,string)"/> on every exit path; a
        /// leaked in-flight entry permanently bricks the bot until pod
        /// restart.
        /// </summary>
        bool TryClaimInFlight(int botId, string strategy);

        /// <summary>
        /// Like <see cref="TryClaimInFlight(int,string)"/> but also returns
        /// the canonical claim timestamp via <paramref name="claimedAtUtc"/>.
        /// That timestamp must be passed back verbatim into the matching
        /// <see cref="MarkCompleted(int,string,DateTime)"/> call, so the
        /// completion can detect the case where a watchdog reclaimed the
        /// record (replacing claimedAtUtc) while the original worker was
        /// still running. Without the timestamp guard the original worker's
        /// finishing would incorrectly clear the new claim's in-flight
        /// marker, allowing a duplicate analysis to start beside it.
        /// </summary>
        bool TryClaimInFlight(int botId, string strategy, out DateTime claimedAtUtc);

        /// <summary>
        /// Release the in-flight slot for a (bot,strategy) pair. Always
        /// called via <c>finally</c> from the SignalR job's OnStart
        /// boundary, so a process crash mid-prompt only loses one request
        /// rather than bricking the bot.
        ///
        /// <b>Prefer the timestamped overload when you have one from
        /// <see cref="TryClaimInFlight(int,string,out DateTime)"/>.</b>
        /// This parameterless overload exists only for back-compat with
        /// callers that didn't capture the claim timestamp; it removes the
        /// in-flight marker unconditionally, so a stale worker whose claim
        /// was reclaimed by the watchdog will accidentally clear the
        /// replacement claim's marker.
        /// </summary>
        void MarkCompleted(int botId, string strategy);

        /// <summary>
        /// Timestamp-aware completion. Only clears the in-flight marker if
        /// the stored timestamp still matches the one returned by the
        /// worker's earlier <see cref="TryClaimInFlight(int,string,out DateTime)"/>
        /// call. If the watchdog reclaimed the record (so the timestamp
        /// differs), this call becomes a no-op — letting the original
        /// worker safely return without disturbing the new claim.
        /// </summary>
        void MarkCompleted(int botId, string strategy, DateTime claimedAtUtc)
            => MarkCompleted(botId, strategy);

        /// <summary>
        /// Reader for a (process-singleton) per-strategy worker.  Idempotent:
        /// returns the same reader instance for the same strategy every time.
        /// New strategies can self-register without code change here.
        /// </summary>
        ChannelReader<AnalysisRequest> ReaderFor(string strategy);

        /// <summary>Diagnostic: number of pending requests awaiting a worker.</summary>
        int QueueDepth(string strategy);

        /// <summary>Diagnostic: is an analysis for this bot currently being processed?</summary>
        bool IsInFlight(int botId, string strategy);
    }
}
