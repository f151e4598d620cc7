/*
 * Reads and writes the trading tables through NHibernate and maps rows to business objects with
 * AutoMapper. Methods that take no session open their own through ConnectionHelper.WithSession.
 * GetBotByAdviser, SaveInsertBot and GetAdviserByMagicNumber use the caller's session, so several
 * calls can share one. Each write runs in its own transaction, committed before the method
 * returns.
 */
using AutoMapper;
using BusinessLogic.Repo.Domain;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using NHibernate.Linq;
using ISession = NHibernate.ISession;

namespace BusinessLogic.Repo;

/// <summary>
/// Bots, advisers, alerts, terminals and account balances in the database, mapped to their
/// business objects.
/// </summary>
public class DataService
{
    private readonly IMapper mapper;

    public DataService(IMapper mapper)
    {
        this.mapper = mapper;
    }

    /// <summary>
    /// Symbol and Adviser are fetched in the same query, so mapping the list does not load them one
    /// bot at a time. With showRetired true the filter keeps every row.
    /// </summary>
    public List<TradeBot> GetBots(bool showRetired) => ConnectionHelper.WithSession(session =>
        mapper.Map<List<TradeBot>>(session.Query<DBBot>()
            .Where(b => showRetired || !b.Retired)
            .Fetch(b => b.Symbol).Fetch(b => b.Adviser)
            .ToList()));

    public DBBot GetBotByAdviser(ISession session, int adviserId) =>
        session.Query<DBBot>().FirstOrDefault(b => b.Adviser.Id == adviserId);

    /// <summary>
    /// SaveOrUpdate inserts a bot whose Id is still unsaved and updates one that already has an Id.
    /// </summary>
    public void SaveInsertBot(ISession session, DBBot bot)
    {
        using var tx = session.BeginTransaction();
        session.SaveOrUpdate(bot);
        tx.Commit();
    }

    /// <summary>An adviser's Id is its magic number.</summary>
    public DBAdviser GetAdviserByMagicNumber(ISession session, int magicNumber) => session.Get<DBAdviser>(magicNumber);

    public List<DataAlert> GetDataAlerts(bool showRetired) => ConnectionHelper.WithSession(session =>
        mapper.Map<List<DataAlert>>(session.Query<DBAlert>().Where(a => showRetired || !a.Retired).ToList()));

    /// <summary>The new alert's Id.</summary>
    public int AddAlert(AbstractAlert alert) => ConnectionHelper.WithSession(session =>
    {
        var row = mapper.Map<DBAlert>(alert);
        // Cleared so that the identity column assigns the Id, which Save writes back into row.Id.
        row.Id = 0;
        using var tx = session.BeginTransaction();
        session.Save(row);
        tx.Commit();
        return row.Id;
    });

    /// <summary>False when no stored alert has the alert's Id.</summary>
    public bool UpdateAlert(AbstractAlert alert, bool retired) => ConnectionHelper.WithSession(session =>
    {
        var row = session.Get<DBAlert>(alert.Id);
        if (row == null) return false;
        // The row is already loaded in this session, so the commit flushes the changed properties
        // as an update without a Save call.
        using var tx = session.BeginTransaction();
        row.Name = alert.Name;
        row.Typ = alert.Typ;
        row.Symbol = alert.Symbol;
        row.Dir = alert.Dir;
        row.Price = alert.Price;
        row.Data = alert.Data;
        row.Retired = retired;
        tx.Commit();
        return true;
    });

    /// <summary>Null when no terminal has the account number.</summary>
    public Terminal GetTerminal(long accountNumber) => ConnectionHelper.WithSession(session =>
        mapper.Map<Terminal>(session.Query<DBTerminal>().FirstOrDefault(t => t.AccountNumber == accountNumber)));

    /// <summary>Today's AccountState row of the account takes the balance.</summary>
    public void UpdateBalance(int accountId, decimal balance, decimal equity) => ConnectionHelper.WithSession(session =>
    {
        var today = DateTime.Today;
        using var tx = session.BeginTransaction();
        // Date is DateTime.Today, which is local midnight, so every call on the same day finds and
        // overwrites one row, and the first call of a day inserts it.
        var state = session.Query<DBAccountState>().FirstOrDefault(s => s.AccountId == accountId && s.Date == today)
                    ?? new DBAccountState { AccountId = accountId, Date = today };
        state.Balance = balance;
        session.SaveOrUpdate(state);
        tx.Commit();
        return state.Id;
    });
}
