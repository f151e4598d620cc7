/*
 * A ledger transaction as the spending service returns it, copied field by field from the stored
 * row.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Services.Spending;

public class TxnDto
{
    public int Id { get; set; }
    public int AccountId { get; set; }
    public int? CategoryId { get; set; }
    /// <summary>
    /// Date only: Save stores the date part.
    /// </summary>
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public LedgerDirection Direction { get; set; }
    public string Payee { get; set; }
    public TxnStatus Status { get; set; }
}
