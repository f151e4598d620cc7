using BusinessLogic.BusinessObjects;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Serilog;
using System.Collections.Concurrent;

namespace DallaVik
{
    /// <summary>
    /// Positions state machine shared by the MT4 and MT5 managers.
    /// <list type="bullet">
    /// <item>Thread-safety. All <c>Positions</c> mutations happen under <see cref="Sync"/>; change sets are broadcast and
    /// persisted after the lock is released, persistence being serialised by a dedicated gate.</item>
    /// <item>Reconciliation. <c>UpdatePositions</c> performs an authoritative remove-missing + upsert per account;
    /// <c>UpdateSLTP</c> only touches the magic-matched trades of the account and is never persisted.</item>
    /// </list>
    /// </summary>
    public abstract class PositionsManagerBase : ITerminalEvents
    {
        protected readonly ILogger Log;
        // outbound messaging; positions go to subscribers
        protected readonly IMessagingService Messaging;
        protected readonly RatesService Rates;

        // ---- platform-specific hooks ----

        /// <summary>Tag/adjust an incoming position with platform specifics before reconciliation.</summary>
        protected abstract void PrepareIncoming(PositionInfo incoming, Terminal terminal);

        /// <summary>Today's realised deals as client DTOs.</summary>
        public abstract List<DealInfo> GetTodayDeals();

        /// <summary>Today's aggregate statistics.</summary>
        public abstract Task<TodayStat> GetTodayStat();

        /// <summary>Whether an incoming signal may be traded by this manager.</summary>
        public abstract bool CheckTradeAllowed(SignalInfo signal);

        /// <summary>Persist the new account balance/equity.</summary>
        public abstract Task UpdateBalance(int accountNumber, decimal balance, decimal equity);

        // global lock: protects Positions and the snapshot sequencer
        protected readonly Lock Sync = new();
        // guards the live daily accumulator
        protected readonly Lock StatSync = new();
        /// <summary>
        /// This lock is separate from Sync so that persisting never blocks position reads or
        /// reconciliation.
        /// </summary>
        private readonly Lock persistGate = new();

        // known terminals by account number; accounts registered after start-up are added on lookup
        protected readonly ConcurrentDictionary<long, Terminal> Terminals = [];
        // unknown accounts are re-checked against the DB at most once per minute each
        private static readonly TimeSpan UnknownAccountRetry = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Maps an unknown account to the time of its last DB attempt, for back-off.
        /// </summary>
        private readonly ConcurrentDictionary<long, DateTime> unknownAccounts = [];
        protected readonly TodayStat TodayStat = new();
        protected readonly SnapshotSequencer Sequencer = new();

        /// <summary>All known positions keyed by ticket (in MT4/MT5 ticket ~= position id).</summary>
        protected ConcurrentDictionary<long, PositionInfo> Positions = [];

        protected PositionsManagerBase(IMessagingService messaging, RatesService rates)
        {
            // Log entries are tagged with the concrete derived type, not the base class.
            Log = Serilog.Log.ForContext(GetType());
            Messaging = messaging;
            Rates = rates;
        }

        /// <summary>
        /// SLTP-only variant of <see cref="PrepareIncoming"/>: carries the DB Broker string and converts Profit to USD.
        /// </summary>
        protected virtual void PrepareIncomingSltp(PositionInfo incoming, Terminal terminal)
        {
            incoming.AccountName = terminal.Broker;   // DB Broker string (for star-client detection downstream)
            // The decimal cast throws on NaN or values beyond the decimal range.
            incoming.Profit = ToUsd(incoming.Profit, terminal.Currency);
        }

        /// <summary>
        /// Merge platform-owned state (server-injected Role) from a matched existing position into a freshly decoded
        /// incoming DTO before applying. Returns true when it touches a persisted field (Role) so the diff knows a DB write is needed.
        /// </summary>
        protected virtual bool MergeExisting(PositionInfo existing, PositionInfo incoming)
        {
            // The comparison is ordinal, so two null Roles count as equal.
            if (!string.Equals(incoming.Role, existing.Role, StringComparison.Ordinal))
            {
                // The stored Role always overrides whatever the incoming position carries.
                incoming.Role = existing.Role;
                return true;
            }
            return false;
        }

        // optional persistence hook; invoked under the persist gate
        protected virtual void Persist()
        {
        }

        /// <summary>Convert a monetary value expressed in <paramref name="currency"/> to USD.</summary>
        protected double ToUsd(double value, string currency)
            => (double)Rates.ConvertToUSD((decimal)value, currency);

        /// <summary>
        /// Look up an account not yet in <see cref="Terminals"/> against the DB; null when unknown.
        /// A hit is registered into <see cref="Terminals"/> by <see cref="TryGetTerminal"/>.
        /// </summary>
        protected virtual Terminal LoadTerminal(long accountNumber) => null;

        /// <summary>
        /// Resolve an account's terminal. A number missing from <see cref="Terminals"/> is re-resolved against the DB at most
        /// once per minute (<see cref="unknownAccounts"/>), so an account registered since service start is adopted;
        /// a still-unknown number is logged as a warning and yields nothing.
        /// </summary>
        protected bool TryGetTerminal(long accountNumber, out Terminal terminal, string operation)
        {
            if (Terminals.TryGetValue(accountNumber, out terminal))
            {
                return true;
            }

            var now = DateTime.UtcNow;
            // The DB is queried on the first miss or once the last attempt is over a minute old.
            // For example, a miss at t reaches LoadTerminal, and further misses before t+1min only
            // warn.
            if (!unknownAccounts.TryGetValue(accountNumber, out var last) || now - last > UnknownAccountRetry)
            {
                // The attempt time is stored before loading, so callers racing within the window
                // skip the DB. If LoadTerminal throws, the next attempt still waits a minute.
                unknownAccounts[accountNumber] = now;
                terminal = LoadTerminal(accountNumber);
                if (terminal != null)
                {
                    Terminals[accountNumber] = terminal;
                    // A hit ends the back-off, so the entry cannot outlive the account's adoption.
                    unknownAccounts.TryRemove(accountNumber, out _);
                    Log.Information("{Operation}: account {Account} registered since start-up; now tracked", operation, accountNumber);
                    return true;
                }
            }
            // This is logged on every miss, including those inside the back-off window that skip
            // the DB.
            Log.Warning("{Operation}: unknown account {Account}; ignoring", operation, accountNumber);
            return false;
        }

        /// <summary>Snapshot of every known position (thread-safe copy).</summary>
        public virtual List<PositionInfo> GetAllPositions()
        {
            lock (Sync)
            {
                // The list is new, but it holds the stored position instances.
                return Positions.Values.ToList();
            }
        }

        /// <summary>Positions whose <c>Magic</c> equals the given adviser id, plus the account's shared trades on the symbol.</summary>
        public virtual List<PositionInfo> GetPositions4Adviser(long adviserId, string symbol, long account)
        {
            lock (Sync)
            {
                // a trade belongs to an adviser either by its magic or as a shared trade (magic 0) of the account on the symbol
                return Positions.Values.Where(p =>
                        p.Magic == adviserId ||
                        (p.Magic == 0 && p.Account == account && string.Equals(p.Symbol, symbol))
                ).ToList();
            }
        }

        // ---------- inbound events ----------

        /// <summary>Additive import: add the positions, skipping any already known, and broadcast only those.</summary>
        public void AddOrders(long magicId, long accountNumber, IEnumerable<PositionInfo> orders)
        {
            var cs = new ChangeSet();
            lock (Sync)
            {
                foreach (var pos in orders ?? Array.Empty<PositionInfo>())
                {
                    // A known ticket keeps its stored instance. The incoming copy is discarded and
                    // not broadcast.
                    if (Positions.TryAdd(pos.Ticket, pos))
                    {
                        cs.Inserted.Add(pos);
                    }
                }
            }
            // Persistence is requested only when something actually changed.
            cs.Persist = cs.Any;
            Flush(cs);
        }

        /// <summary>Additive import: overwrite the positions already known; unknown tickets are ignored (not inserted).</summary>
        public void UpdateOrders(long magicId, long accountNumber, IEnumerable<PositionInfo> orders)
        {
            var cs = new ChangeSet();
            lock (Sync)
            {
                foreach (var pos in orders ?? Array.Empty<PositionInfo>())
                {
                    // The whole object is replaced without MergeExisting, so the incoming Role
                    // wins here.
                    if (Positions.TryGetValue(pos.Ticket, out var existing) &&
                        Positions.TryUpdate(pos.Ticket, pos, existing))
                    {
                        cs.Updated.Add(pos);
                    }
                }
            }
            cs.Persist = cs.Any;
            Flush(cs);
        }

        /// <summary>Additive import: drop the incoming tickets; absent tickets are a no-op.</summary>
        public void DeleteOrders(long magicId, long accountNumber, IEnumerable<PositionInfo> orders)
        {
            var cs = new ChangeSet();
            lock (Sync)
            {
                foreach (var pos in orders ?? Array.Empty<PositionInfo>())
                {
                    if (Positions.TryRemove(pos.Ticket, out _))
                    {
                        cs.Removed.Add(pos.Ticket);
                    }
                }
            }
            cs.Persist = cs.Any;
            Flush(cs);
        }

        /// <summary>
        /// Authoritative full-state import for one account: positions of the account with a positive ticket that are missing
        /// from the snapshot are removed, unknown ones are added and known ones are overwritten. The snapshot is applied only
        /// when the account is known and the per-(account, source) sequencer accepts it.
        /// </summary>
        public void UpdatePositions(long magicId, AccountSnapshot snapshot)
        {
            // An account number of 0 is treated the same as no snapshot.
            if (snapshot == null || snapshot.Account == 0L)
            {
                return;
            }

            // A null item list counts as empty, so an admitted snapshot with no items removes
            // every positive-ticket position of the account.
            var items = snapshot.Items ?? [];
            foreach (var pos in items)
            {
                // position -> account reference and the account-level state the position carries
                pos.Account = snapshot.Account;
                pos.MarginMode = snapshot.MarginMode;
                pos.AccountCurrency = snapshot.Currency;
            }

            // Positions with a non-positive ticket are never swept by a snapshot, even when absent
            // from it.
            if (Reconcile(snapshot.Account, items, "UpdatePositions", sltpOnly: false,
                existing => existing.Ticket > 0,
                admit: () => Sequencer.Accept(snapshot.Account, magicId, snapshot.ServerTime, snapshot.Seq)))
            {
                // This runs after the change set has been flushed and outside Sync.
                OnSnapshot(snapshot);
            }
            else
            {
                Log.Debug("UpdatePositions: snapshot for {Account} from {Magic} (time {Time}, seq {Seq}) not applied",
                    snapshot.Account, magicId, snapshot.ServerTime, snapshot.Seq);
            }
        }

        /// <summary>
        /// Platform extension point for state that rides the same message as the positions but is not a position;
        /// invoked only for an applied snapshot.
        /// </summary>
        protected virtual void OnSnapshot(AccountSnapshot snapshot) { }

        /// <summary>SLTP refresh: reconcile the given magic+account trades onto the manager's set and broadcast them;
        /// magic-owned state is not merged and the changes are not persisted.</summary>
        public void UpdateSLTP(long magicId, long accountNumber, IEnumerable<PositionInfo> incoming)
        {
            Reconcile(accountNumber, incoming, "UpdateSLTP", sltpOnly: true,
                existing => existing.Magic == magicId);
        }

        /// <summary>
        /// Shared Terminal-lookup + prepare + diff/broadcast spine of <see cref="UpdatePositions"/> /
        /// <see cref="UpdateSLTP"/>: <paramref name="sltpOnly"/> selects <see cref="PrepareIncomingSltp"/> (no MergeExisting
        /// on update, no persistence) and <paramref name="deleteWhen"/> restricts removal to the positions the incoming set
        /// speaks for. Returns false when the account is unknown or the sequence gate rejects the snapshot.
        /// </summary>
        private bool Reconcile(long accountNumber, IEnumerable<PositionInfo> incomingSeq, string operation,
            bool sltpOnly, Func<PositionInfo, bool> deleteWhen, Func<bool> admit = null)
        {
            if (!TryGetTerminal(accountNumber, out var terminal, operation))
            {
                return false;
            }

            // Null entries and entries for other accounts are dropped silently. UpdateSLTP callers
            // must set Account on each item themselves.
            var incoming = (incomingSeq ?? Array.Empty<PositionInfo>()).Where(p => p != null && p.Account == accountNumber).ToList();
            // Prepare runs outside Sync and mutates the incoming objects, which then become the
            // stored instances.
            foreach (var pos in incoming)
            {
                if (sltpOnly)
                {
                    PrepareIncomingSltp(pos, terminal);
                }
                else
                {
                    PrepareIncoming(pos, terminal);
                }
                pos.AccountName = terminal.Broker; // restore the DB Broker string overwritten by the prepare step
            }

            var cs = new ChangeSet();
            lock (Sync)
            {
                // the ordering gate is evaluated and committed inside the same lock as the snapshot application, so
                // overlapping messages can neither interleave half a state nor commit a verdict for a replaced state
                if (admit != null && !admit())
                {
                    // A rejected snapshot leaves the change set empty, so nothing is broadcast or
                    // persisted. A terminal adopted during lookup stays registered.
                    return false;
                }
                // scoped to this account only — other accounts' positions must be neither swept nor modified; within the
                // account, deleteWhen decides which repo positions the incoming set speaks for
                var diff = SnapshotReconciler.Diff(
                    Positions.Values.Where(p => p.Account == accountNumber).ToList(), incoming, deleteWhen);
                foreach (var (existing, pos) in diff.Updated)
                {
                    // Role is copied from the stored position onto the replacement, so it survives
                    // the swap. A differing Role requests persistence even if the swap below does
                    // not happen.
                    if (!sltpOnly && MergeExisting(existing, pos)) // server owns some fields of magic-matched positions — incoming never carries them
                    {
                        cs.Persist = true;
                    }
                    if (Positions.TryUpdate(pos.Ticket, pos, existing))
                    {
                        // Other updated fields, such as price or profit, are broadcast without
                        // requesting persistence.
                        cs.Updated.Add(pos);
                    }
                }
                foreach (var ticket in diff.Removed)
                {
                    if (Positions.TryRemove(ticket, out _))
                    {
                        cs.Removed.Add(ticket);
                        // Any removal or insertion requests persistence; plain updates request it
                        // only through MergeExisting.
                        cs.Persist = true;
                    }
                }
                foreach (var pos in diff.Inserted)
                {
                    if (Positions.TryAdd(pos.Ticket, pos))
                    {
                        cs.Inserted.Add(pos);
                        cs.Persist = true;
                    }
                }
            }
            if (sltpOnly)
            {
                // This is forced off after the fact, because removals and insertions above set
                // Persist even on the SLTP path.
                cs.Persist = false; // SLTP changes are live-only
            }
            Flush(cs);
            return true;
        }

        // ---------- change-set publication ----------

        protected sealed class ChangeSet
        {
            public readonly List<PositionInfo> Inserted = [];
            public readonly List<PositionInfo> Updated = [];
            public readonly List<long> Removed = [];
            public bool Persist;
            /// <summary>
            /// Persist is not considered; only actual list contents count.
            /// </summary>
            public bool Any => Inserted.Count > 0 || Updated.Count > 0 || Removed.Count > 0;
        }

        /// <summary>
        /// Broadcast each change, then, when requested, persist under the persist gate so flushes never overlap;
        /// persistence failures are logged.
        /// </summary>
        protected void Flush(ChangeSet cs)
        {
            // Broadcasts run outside Sync, always in the order inserts, updates, removes,
            // regardless of the order in which they were applied.
            foreach (var pos in cs.Inserted)
            {
                InsertPosition(pos);
            }
            foreach (var pos in cs.Updated)
            {
                UpdatePosition(pos);
            }
            foreach (var ticket in cs.Removed)
            {
                RemovePosition(ticket);
            }

            if (cs.Persist)
            {
                try
                {
                    // Persistence is serialised by its own lock, so a slow Persist never holds
                    // Sync.
                    lock (persistGate)
                    {
                        Persist();
                    }
                }
                catch (Exception e)
                {
                    // The failure is swallowed, so the caller sees success and the in-memory state
                    // stays changed.
                    Log.Error(e, "Failed to persist positions");
                }
            }
        }

        // ---------- queries / event handlers ----------

        /// <summary>Look up a position by ticket.</summary>
        public PositionInfo getPosition(long ticket)
            => Positions.TryGetValue(ticket, out var pos) ? pos : null;

        /// <summary>Remove a position locally and from the advisers.</summary>
        public virtual void DeletePosition(long ticket)
        {
            var cs = new ChangeSet();
            lock (Sync)
            {
                if (Positions.TryRemove(ticket, out _))
                {
                    cs.Removed.Add(ticket);
                }
            }
            // A ticket that is already gone produces no broadcast and no persist.
            cs.Persist = cs.Any;
            Flush(cs);
        }

        /// <summary>Broadcast a new position to the advisers.</summary>
        public virtual void InsertPosition(PositionInfo pos)
        {
            Messaging.SendMessage(WsMessageType.InsertPosition, pos);
        }

        public virtual void UpdatePosition(PositionInfo pos)
        {
            Messaging.SendMessage(WsMessageType.UpdatePosition, pos);
        }

        public virtual void RemovePosition(long ticket)
        {
            Messaging.SendMessage(WsMessageType.RemovePosition, ticket);
        }

        /// <summary>
        /// Apply a client-origin position change: only the <see cref="PositionInfo.Role"/> of the known position
        /// with the same ticket is taken over, under the lock.
        /// </summary>
        public void UpdatePositionFromClient(PositionInfo pos)
        {
            if (pos == null)
            {
                return;
            }
            lock (Sync)
            {
                if (Positions.TryGetValue(pos.Ticket, out var existing))
                {
                    // The stored instance is changed in place, and no change set is flushed, so
                    // this Role is neither broadcast nor persisted here.
                    existing.Role = pos.Role;
                }
            }
        }
    }
}
