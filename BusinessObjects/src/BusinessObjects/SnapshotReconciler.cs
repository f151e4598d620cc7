/*
 * Sorts a stored set of positions against a fresh snapshot, matched by Ticket, into inserted,
 * updated and removed lists. Incoming entries are indexed first, and each existing entry that
 * finds a match consumes it. Whatever is still indexed afterward is new.
 */
using System.Runtime.CompilerServices;

namespace BusinessObjects.BusinessObjects;

public static class SnapshotReconciler
{
    public sealed class Result
    {
        public readonly List<PositionInfo> Inserted = new();

        public readonly List<(PositionInfo Old, PositionInfo Incoming)> Updated = new();

        public readonly List<long> Removed = new();
    }

    public static Result Diff(IEnumerable<PositionInfo> existing, IEnumerable<PositionInfo> incoming, Func<PositionInfo, bool> deleteWhen)
    {
        var incomingByTicket = new Dictionary<long, PositionInfo>();

        var insertionOrder = new List<long>();

        foreach (var p in incoming ?? System.Array.Empty<PositionInfo>())
        {
            if (p == null) continue;

            // The first occurrence of a ticket wins and later duplicates are dropped;
            // insertionOrder keeps snapshot order for Inserted.
            if (incomingByTicket.TryAdd(p.Ticket, p)) insertionOrder.Add(p.Ticket);
        }

        var result = new Result();

        foreach (var old in existing ?? System.Array.Empty<PositionInfo>())
        {
            if (incomingByTicket.Remove(old.Ticket, out var fresh))
            {
                result.Updated.Add((old, fresh));
                continue;
            }

            // An unmatched existing position is listed as removed only when deleteWhen agrees;
            // otherwise it appears in no list.
            if (deleteWhen(old)) result.Removed.Add(old.Ticket);
        }

        foreach (var ticket in insertionOrder)
        {
            if (incomingByTicket.TryGetValue(ticket, out var p)) result.Inserted.Add(p);
        }

        return result;
    }
}
