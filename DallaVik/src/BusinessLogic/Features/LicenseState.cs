/*
 * Describes the licence as the licence service reports it. IsActive counts both Active and Trial,
 * so a trial unlocks its plan just as a paid licence does.
 */
namespace BusinessLogic.Features;

public class LicenseState
{
    public LicenseStatusKind Kind { get; set; }

    public PlanType Plan { get; set; }

    public string PlanName => Plan.ToString();

    public string? LicenseKey { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public int? TrialDaysLeft { get; set; }

    public bool IsTrial => Kind == LicenseStatusKind.Trial;

    public DateTime? ActivatedAt { get; set; }

    public bool IsOffline { get; set; }

    public bool IsActive => Kind is LicenseStatusKind.Active or LicenseStatusKind.Trial;

    public string? Message { get; set; }
}
