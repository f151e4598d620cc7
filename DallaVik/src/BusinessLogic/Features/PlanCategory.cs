namespace BusinessLogic.Features;

/// <summary>The line a plan belongs to, shown beside it in the plans listing.</summary>
public enum PlanCategory
{
    Free,
    Trading,
    Spending
}
