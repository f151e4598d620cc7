using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Services.Spending;

/// <summary>A transaction to create or update. Account and an amount above zero are required.</summary>
public class TxnInput
{
    public int? AccountId { get; set; }
    public int? CategoryId { get; set; }
    /// <summary>Today when empty.</summary>
    public DateTime? Date { get; set; }
    public decimal? Amount { get; set; }
    /// <summary>Debit (spending) when empty.</summary>
    public LedgerDirection? Direction { get; set; }
    public string Payee { get; set; }
    /// <summary>Posted (when empty) or Pending; read on create only.</summary>
    public TxnStatus? Status { get; set; }
}
