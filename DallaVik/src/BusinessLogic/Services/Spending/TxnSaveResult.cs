namespace BusinessLogic.Services.Spending;

/// <summary>The saved transaction and its account's balance after the save.</summary>
public class TxnSaveResult
{
    public TxnDto Transaction { get; set; }
    public decimal AccountBalance { get; set; }
}
