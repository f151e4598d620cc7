namespace BusinessLogic.Services.Spending;

/// <summary>The overview of each month in a range, oldest first.</summary>
public class TrendsDto
{
    public List<MonthOverviewDto> Months { get; set; }
}
