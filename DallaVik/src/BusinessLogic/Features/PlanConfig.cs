/*
 * Holds one plan's prices, count limits and feature list as init-only values, fixed once
 * PlanLimits builds the row.
 */
namespace BusinessLogic.Features;

/// <summary>
/// The figures and features of one plan. A count of -1 means unlimited. The flags follow the
/// feature list.
/// </summary>
public class PlanConfig
{
    public decimal MonthlyPrice { get; init; }
    public decimal YearlyPrice { get; init; }
    public decimal LifetimePrice { get; init; }
    public decimal ListMonthlyPrice { get; init; }
    public decimal ListYearlyPrice { get; init; }
    public int MaxTerminals { get; init; }
    public int MaxWallets { get; init; }
    public int MaxAlerts { get; init; }
    public int MaxApiCallsPerDay { get; init; }
    /// <summary>
    /// PlanLimits.GetLimit reads this for the "exports" metric. A value of -1 there makes
    /// IsWithinLimitAsync always true.
    /// </summary>
    public int MaxExportsPerMonth { get; init; }
    public IReadOnlyList<Feature> Features { get; init; }

    /// <summary>
    /// Each flag is a lookup in Features, so a null Features list makes every flag throw. For
    /// example, a plan whose list holds CryptoModule reports HasCryptoModule as true.
    /// </summary>
    public bool HasCryptoModule => Features.Contains(Feature.CryptoModule);
    public bool HasAdvancedAlerts => Features.Contains(Feature.AdvancedAlerts);
    public bool HasApiAccess => Features.Contains(Feature.ApiAccess);
    public bool HasExportData => Features.Contains(Feature.ExportData);
    public bool HasBacktesting => Features.Contains(Feature.Backtesting);
    public bool HasMultiUser => Features.Contains(Feature.MultiUser);
    public bool HasPrioritySupport => Features.Contains(Feature.PrioritySupport);
}
