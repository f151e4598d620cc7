namespace BusinessLogic.Features;

/// <summary>
/// Declared in ascending order of tier: RequiresPlanAttribute compares the values.
/// </summary>
public enum PlanType
{
    Free,
    Pro,
    SpendingPro
}
