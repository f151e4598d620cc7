/*
 * Filters out stale or repeated snapshots per account by keeping the last accepted server time,
 * sender and sequence mark. Updates use lock-free compare-and-swap retries.
 */
using System.Collections.Concurrent;

namespace BusinessObjects.BusinessObjects;

public class SnapshotSequencer
{
    private readonly ConcurrentDictionary<long, Mark> last = new();

    public bool Accept(long account, long sender, long serverTime, long seq)
    {
        while (true)
        {
            var incoming = new Mark(serverTime, sender, seq);

            if (!last.TryGetValue(account, out var prev))
            {
                if (!last.TryAdd(account, incoming)) continue;

                return true;
            }

            // At equal server time, a different sender always counts as newer, while the same
            // sender must raise seq. With prev (100,A,5), (100,A,5) is rejected and (100,B,1)
            // accepted.
            var isNewer = serverTime > prev.ServerTime
                          || serverTime == prev.ServerTime && sender == prev.Sender && seq > prev.Seq
                          || serverTime == prev.ServerTime && sender != prev.Sender;

            if (!isNewer) return false;

            if (last.TryUpdate(account, incoming, prev)) return true;
        }
    }

    private readonly record struct Mark(long ServerTime, long Sender, long Seq);
}
