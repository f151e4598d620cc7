namespace BusinessLogic.Features;

/// <summary>The plan this instance runs on, as the subscription page shows it.</summary>
public class PlanStatus
{
    public PlanType Plan { get; set; }

    public string PlanName => Plan.ToString();

    public string Category { get; set; }

    public bool IsActive { get; set; }

    public bool IsTrial { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public int? TrialDaysLeft { get; set; }

    public List<string> Features { get; set; }

    /// <summary>The Free plan with no licence behind it.</summary>
    public static PlanStatus CreateDefault() => new()
    {
        Plan = PlanType.Free,
        Category = PlanLimits.GetCategoryForPlan(PlanType.Free).ToString(),
        Features = PlanLimits.PlanFeatures[PlanType.Free].Select(f => f.ToString()).ToList()
    };
}
