/*
 * Unit tests for SnapshotReconciler.Diff and SnapshotSequencer.Accept that need no backend host.
 * Diff matches positions by Ticket, and the cases show how it handles nulls, duplicates and
 * removals. Accept's cases show snapshots ordered per key by server time first and sequence number
 * second.
 */
using BusinessObjects.BusinessObjects;
using Xunit;

namespace Tests;

public class SnapshotRulesTests
{
    private static PositionInfo P(long ticket, string symbol = "BTC") => new() { Ticket = ticket, Symbol = symbol };

    [Fact]
    public void Diff_updates_inserts_in_snapshot_order_and_removes_only_where_asked()
    {
        var existing = new[] { P(1), P(2), P(3) };
        // Holds a new ticket 9, a null, an update of ticket 1, a new ticket 5, and later
        // duplicates of 1 and 9.
        var incoming = new[] { P(9), null, P(1, "new"), P(5), P(1, "dup"), P(9, "dup") };

        // The predicate allows only ticket 2 to be removed.
        var result = SnapshotReconciler.Diff(existing, incoming, old => old.Ticket == 2);

        // Only the first incoming copy of ticket 1 counts as the update, and its later duplicate
        // is ignored.
        var (old, fresh) = Assert.Single(result.Updated);
        Assert.Equal(1, old.Ticket);
        Assert.Equal("new", fresh.Symbol);
        // New tickets are inserted in snapshot order, and ticket 9 keeps its first copy's symbol.
        Assert.Equal(new long[] { 9, 5 }, result.Inserted.Select(p => p.Ticket));
        Assert.Equal("BTC", result.Inserted[0].Symbol);
        // Tickets 2 and 3 are both missing from the snapshot, but only ticket 2 passes the
        // predicate, so ticket 3 stays.
        Assert.Equal(new long[] { 2 }, result.Removed);

        // Null existing and incoming lists give empty results.
        var empty = SnapshotReconciler.Diff(null, null, _ => true);
        Assert.Empty(empty.Inserted);
        Assert.Empty(empty.Removed);
    }

    [Fact]
    public void Accept_takes_only_newer_snapshots()
    {
        var sequencer = new SnapshotSequencer();

        Assert.True(sequencer.Accept(7, sender: 1, serverTime: 100, seq: 1));
        Assert.True(sequencer.Accept(7, sender: 1, serverTime: 100, seq: 2));
        // Repeating sequence 2 at the same server time is refused.
        Assert.False(sequencer.Accept(7, sender: 1, serverTime: 100, seq: 2));
        // A different sender at the same server time is accepted even with a lower sequence
        // number.
        Assert.True(sequencer.Accept(7, sender: 2, serverTime: 100, seq: 0));
        // An older server time is refused even with a much higher sequence number. A newer one is
        // accepted with sequence 0.
        Assert.False(sequencer.Accept(7, sender: 1, serverTime: 99, seq: 50));
        Assert.True(sequencer.Accept(7, sender: 1, serverTime: 101, seq: 0));
        // Key 8 has its own history.
        Assert.True(sequencer.Accept(8, sender: 1, serverTime: 1, seq: 0));
    }
}
