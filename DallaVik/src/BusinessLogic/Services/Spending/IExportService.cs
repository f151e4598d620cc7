namespace BusinessLogic.Services.Spending;

/// <summary>CSV export of transactions. Behind the SpendingPro plan gate: declared, not implemented.</summary>
public interface IExportService
{
    string TransactionsCsv(int personId, TxnFilter filter);
}
