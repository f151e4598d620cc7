namespace BusinessLogic.Services.Spending;

/// <summary>What GET transactions filters on; each empty member filters nothing.</summary>
public class TxnFilter
{
    public int? AccountId { get; set; }
    public int? CategoryId { get; set; }
    /// <summary>First and last day, both included.</summary>
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    /// <summary>Part of the payee.</summary>
    public string Text { get; set; }
    public int Skip { get; set; }
    /// <summary>The page size; 0 means 50.</summary>
    public int Take { get; set; }
}
