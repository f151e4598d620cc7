namespace BusinessLogic.Services.Spending;

/// <summary>One category's sums in a month; CategoryId and Name are empty for uncategorized transactions.</summary>
public class CategoryTotalDto
{
    public int? CategoryId { get; set; }
    public string Name { get; set; }
    public decimal Income { get; set; }
    public decimal Spending { get; set; }
    public decimal Net { get; set; }
}
