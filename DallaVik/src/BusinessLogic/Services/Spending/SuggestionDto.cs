using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Services.Spending;

/// <summary>What the person last booked for the payee; empty members when nothing was.</summary>
public class SuggestionDto
{
    public string Payee { get; set; }
    public int? CategoryId { get; set; }
    public decimal? Amount { get; set; }
    public LedgerDirection? Direction { get; set; }
}
