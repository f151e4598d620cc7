namespace BusinessLogic.Services.Spending;

/// <summary>
/// The ledger of a person's spending accounts. Every call is scoped to that person: another
/// person's ids are not found (ArgumentException).
/// </summary>
public interface ITransactionService
{
    List<SpendingAccountDto> ListAccounts(int personId);

    TxnPage List(int personId, TxnFilter filter);

    TxnSaveResult Create(int personId, TxnInput input);

    TxnSaveResult Update(int personId, int id, TxnInput input);

    TxnDto Void(int personId, int id);

    TxnSaveResult Confirm(int personId, int id);

    TxnDto Skip(int personId, int id);

    /// <summary>month is "yyyy-MM"; empty means the current month.</summary>
    MonthOverviewDto MonthOverview(int personId, string month);

    SuggestionDto Suggest(int personId, string payee);

    /// <summary>The overview of each month from one "yyyy-MM" to another, both included.</summary>
    TrendsDto Trends(int personId, string from, string to);
}
