namespace BusinessLogic.Services.Spending;

/// <summary>A month's Posted transactions summed, in all and per category.</summary>
public class MonthOverviewDto
{
    /// <summary>"yyyy-MM".</summary>
    public string Month { get; set; }
    public decimal Income { get; set; }
    public decimal Spending { get; set; }
    /// <summary>Income less spending.</summary>
    public decimal Net { get; set; }
    /// <summary>Most spending first.</summary>
    public List<CategoryTotalDto> Categories { get; set; }
}
