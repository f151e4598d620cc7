/*
 * Keeps a person's ledger of spending transactions: paged listing, create and update through one
 * Save path, status changes through Move, and monthly sums. Each public method opens its own
 * session through ConnectionHelper.WithSession. Accounts, categories and transactions are checked
 * against the person, so a foreign id fails as not found. Only Posted transactions feed Balance,
 * Overview and Suggest, and Totals does the credit and debit sums for Balance and Overview.
 * Create, Update and Confirm return the account's balance after the change along with the
 * transaction.
 */
using System.Globalization;
using BusinessLogic.Repo.Domain;
using BusinessObjects.BusinessObjects;
using NHibernate.Linq;
using ISession = NHibernate.ISession;

namespace BusinessLogic.Services.Spending;

public class TransactionService : ITransactionService
{
    /// <summary>
    /// Page size used when the filter's Take is zero or negative.
    /// </summary>
    private const int DefaultPageSize = 50;

    /// <summary>
    /// Retired accounts are left out, and Balance runs one query per listed account.
    /// </summary>
    public List<SpendingAccountDto> ListAccounts(int personId) => ConnectionHelper.WithSession(session =>
        session.Query<DBAccount>().Where(a => a.PersonId == personId && !a.Retired).OrderBy(a => a.Id).ToList()
            .Select(a => new SpendingAccountDto { Id = a.Id, Name = a.Description, Type = a.Type, Balance = Balance(session, a.Id) })
            .ToList());

    public TxnPage List(int personId, TxnFilter filter) => ConnectionHelper.WithSession(session =>
    {
        // A null filter lists the first page of all of the person's transactions.
        filter ??= new TxnFilter();
        var query = session.Query<DBTxn>().Where(t => t.PersonId == personId);
        if (filter.AccountId != null) query = query.Where(t => t.AccountId == filter.AccountId);
        if (filter.CategoryId != null) query = query.Where(t => t.CategoryId == filter.CategoryId);
        // Save stores dates without a time, so comparing with the filter's date parts makes both
        // ends inclusive whatever time they carry.
        if (filter.From != null) query = query.Where(t => t.Date >= filter.From.Value.Date);
        if (filter.To != null) query = query.Where(t => t.Date <= filter.To.Value.Date);
        var text = filter.Text?.Trim();
        // A blank text filters nothing; otherwise the payee must contain it.
        if (!string.IsNullOrEmpty(text)) query = query.Where(t => t.Payee.Contains(text));
        // Total counts every match before paging. Id breaks date ties so pages stay stable. A
        // negative Skip becomes 0; Skip 100 with Take 0 returns matches 101 to 150.
        return new TxnPage
        {
            Total = query.Count(),
            Items = query.OrderByDescending(t => t.Date).ThenByDescending(t => t.Id)
                .Skip(Math.Max(0, filter.Skip)).Take(filter.Take > 0 ? filter.Take : DefaultPageSize)
                .ToList().Select(ToDto).ToList()
        };
    });

    public TxnSaveResult Create(int personId, TxnInput input) => Save(personId, null, input);

    public TxnSaveResult Update(int personId, int id, TxnInput input) => Save(personId, id, input);

    /// <summary>
    /// Void accepts a Posted or Pending transaction; a Skipped or already Void one is refused.
    /// </summary>
    public TxnDto Void(int personId, int id) =>
        ConnectionHelper.WithSession(session => ToDto(Move(session, personId, id, TxnStatus.Void, TxnStatus.Posted, TxnStatus.Pending)));

    /// <summary>
    /// Confirming makes the amount count in the balance, so the account's new balance comes back
    /// with it.
    /// </summary>
    public TxnSaveResult Confirm(int personId, int id) =>
        ConnectionHelper.WithSession(session => SaveResult(session, Move(session, personId, id, TxnStatus.Posted, TxnStatus.Pending)));

    public TxnDto Skip(int personId, int id) =>
        ConnectionHelper.WithSession(session => ToDto(Move(session, personId, id, TxnStatus.Skipped, TxnStatus.Pending)));

    public MonthOverviewDto MonthOverview(int personId, string month) =>
        ConnectionHelper.WithSession(session => Overview(session, personId, ParseMonth(month)));

    public SuggestionDto Suggest(int personId, string payee) => ConnectionHelper.WithSession(session =>
    {
        // Lowercasing both sides makes the match ignore case. A blank payee skips the query and
        // returns only the payee, which is echoed back untrimmed.
        var name = payee?.Trim().ToLower();
        var last = string.IsNullOrEmpty(name) ? null : session.Query<DBTxn>()
            .Where(t => t.PersonId == personId && t.Status == TxnStatus.Posted && t.Payee.ToLower() == name)
            .OrderByDescending(t => t.Date).ThenByDescending(t => t.Id).FirstOrDefault();
        return new SuggestionDto { Payee = payee, CategoryId = last?.CategoryId, Amount = last?.Amount, Direction = last?.Direction };
    });

    public TrendsDto Trends(int personId, string from, string to) => ConnectionHelper.WithSession(session =>
    {
        // Both ends parse to the first of their month, so the loop steps whole months; a range
        // from one month to two months later gives three overviews. A blank end means the current
        // month.
        DateTime start = ParseMonth(from), end = ParseMonth(to);
        if (start > end) throw new ArgumentException($"{from} is after {to}");
        var months = new List<MonthOverviewDto>();
        for (var month = start; month <= end; month = month.AddMonths(1))
            months.Add(Overview(session, personId, month));
        return new TrendsDto { Months = months };
    });

    private static TxnSaveResult Save(int personId, int? id, TxnInput input) => ConnectionHelper.WithSession(session =>
    {
        if (input?.AccountId == null) throw new ArgumentException("A transaction needs an account");
        // The pattern refuses a null amount as well as zero and negative ones.
        if (input.Amount is not > 0) throw new ArgumentException("A transaction needs an amount above zero");
        // The account must be the person's and not retired, on update as well as on create.
        if (!session.Query<DBAccount>().Any(a => a.Id == input.AccountId && a.PersonId == personId && !a.Retired))
            throw new ArgumentException($"Account {input.AccountId} not found");
        // An archived category still passes, since only the owner is checked.
        if (input.CategoryId != null && !session.Query<DBCategory>().Any(c => c.Id == input.CategoryId && c.PersonId == personId))
            throw new ArgumentException($"Category {input.CategoryId} not found");

        DBTxn txn;
        if (id == null)
        {
            // A new transaction starts Posted (the default) or Pending; Skipped and Void are
            // reached only through Move.
            if (input.Status is not (null or TxnStatus.Posted or TxnStatus.Pending))
                throw new ArgumentException("A new transaction is Posted or Pending");
            txn = new DBTxn { PersonId = personId, Status = input.Status ?? TxnStatus.Posted };
        }
        else
        {
            txn = Find(session, personId, id.Value);
            // Update keeps the current status; input.Status is read only on create.
            if (txn.Status is TxnStatus.Skipped or TxnStatus.Void)
                throw new ArgumentException($"A {txn.Status} transaction cannot be changed");
        }
        txn.AccountId = input.AccountId.Value;
        txn.CategoryId = input.CategoryId;
        // The time part is dropped, which List's date filters and Overview's month bounds rely on.
        txn.Date = (input.Date ?? DateTime.Today).Date;
        txn.Amount = input.Amount.Value;
        txn.Direction = input.Direction ?? LedgerDirection.Debit;
        txn.Payee = input.Payee?.Trim();

        using var tx = session.BeginTransaction();
        session.SaveOrUpdate(txn);
        tx.Commit();
        // The balance is read after the commit, so it includes this transaction when it is Posted.
        return SaveResult(session, txn);
    });

    /// <summary>Sets the transaction's status to `to`; refused unless it is now one of `from`.</summary>
    private static DBTxn Move(ISession session, int personId, int id, TxnStatus to, params TxnStatus[] from)
    {
        var txn = Find(session, personId, id);
        if (!from.Contains(txn.Status))
            throw new ArgumentException($"A {txn.Status} transaction cannot become {to}");
        using var tx = session.BeginTransaction();
        // The row was loaded by this session, so the commit writes the new status without
        // SaveOrUpdate.
        txn.Status = to;
        tx.Commit();
        return txn;
    }

    private static DBTxn Find(ISession session, int personId, int id) =>
        session.Query<DBTxn>().FirstOrDefault(t => t.Id == id && t.PersonId == personId)
        ?? throw new ArgumentException($"Transaction {id} not found");

    /// <summary>
    /// Uncategorized transactions form one group with null id and name, and a category absent from
    /// names also gets a null name. Groups sort by spending, largest first.
    /// </summary>
    private static MonthOverviewDto Overview(ISession session, int personId, DateTime start)
    {
        // The range is half-open: from the first of the month up to, not including, the first of
        // the next.
        var end = start.AddMonths(1);
        var rows = session.Query<DBTxn>()
            .Where(t => t.PersonId == personId && t.Status == TxnStatus.Posted && t.Date >= start && t.Date < end).ToList();
        // All of the person's categories are loaded, archived ones included, so every group can be
        // named.
        var names = session.Query<DBCategory>().Where(c => c.PersonId == personId).ToDictionary(c => c.Id, c => c.Name);
        var all = Totals(null, rows);
        return new MonthOverviewDto
        {
            Month = start.ToString("yyyy-MM", CultureInfo.InvariantCulture),
            Income = all.Income,
            Spending = all.Spending,
            Net = all.Net,
            Categories = rows.GroupBy(t => t.CategoryId)
                .Select(g => Totals(g.Key, g, g.Key == null ? null : names.GetValueOrDefault(g.Key.Value)))
                .OrderByDescending(c => c.Spending).ToList()
        };
    }

    /// <summary>
    /// Credits count as income and debits as spending, and an empty set gives zeros. A credit of
    /// 100 with debits of 30 and 20 gives income 100, spending 50, net 50.
    /// </summary>
    private static CategoryTotalDto Totals(int? categoryId, IEnumerable<DBTxn> rows, string name = null)
    {
        var income = rows.Where(t => t.Direction == LedgerDirection.Credit).Sum(t => t.Amount);
        var spending = rows.Where(t => t.Direction == LedgerDirection.Debit).Sum(t => t.Amount);
        return new CategoryTotalDto { CategoryId = categoryId, Name = name, Income = income, Spending = spending, Net = income - spending };
    }

    /// <summary>
    /// Every Posted transaction of the account counts, whatever its date: credits of 500 and debits
    /// of 120 give 380.
    /// </summary>
    private static decimal Balance(ISession session, int accountId) =>
        Totals(null, session.Query<DBTxn>().Where(t => t.AccountId == accountId && t.Status == TxnStatus.Posted).ToList()).Net;

    private static TxnSaveResult SaveResult(ISession session, DBTxn txn) =>
        new() { Transaction = ToDto(txn), AccountBalance = Balance(session, txn.AccountId) };

    private static DateTime ParseMonth(string month)
    {
        // Only an exact yyyy-MM passes, and the parsed value lands on the month's first day at
        // midnight.
        if (string.IsNullOrWhiteSpace(month)) return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        if (!DateTime.TryParseExact(month.Trim(), "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
            throw new ArgumentException($"'{month}' is not a month (yyyy-MM)");
        return start;
    }

    /// <summary>
    /// Each field is copied as stored; every method that returns a transaction maps it here.
    /// </summary>
    private static TxnDto ToDto(DBTxn t) => new()
    {
        Id = t.Id, AccountId = t.AccountId, CategoryId = t.CategoryId, Date = t.Date, Amount = t.Amount,
        Direction = t.Direction, Payee = t.Payee, Status = t.Status
    };
}
