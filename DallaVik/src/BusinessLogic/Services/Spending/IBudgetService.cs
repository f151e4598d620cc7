namespace BusinessLogic.Services.Spending;

/// <summary>Monthly limits per category. Behind the SpendingPro plan gate: declared, not implemented.</summary>
public interface IBudgetService
{
    List<BudgetStatusDto> MonthStatus(int personId, string month);

    List<BudgetStatusDto> SetLimit(int personId, BudgetInput input);

    List<BudgetStatusDto> CopyLastMonth(int personId, string month);
}
