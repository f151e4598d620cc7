namespace BusinessLogic.Services.Spending;

/// <summary>One page of transactions, newest first, and how many match the filter in all.</summary>
public class TxnPage
{
    public List<TxnDto> Items { get; set; }
    public int Total { get; set; }
}
