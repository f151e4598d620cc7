namespace BusinessLogic.Features;

/// <summary>
/// The plans' figures and features, in one table. Nothing in the code states a price or a count,
/// so every price is 0 and every count -1 (unlimited). The features follow the code's gates:
/// backtesting and its bulk export need Pro (BacktestController), the spending export needs
/// SpendingPro, and SpendingPro passes every Pro gate. What no gate holds back is in every plan;
/// nothing in the code gives any plan priority support.
/// </summary>
public static class PlanLimits
{
    private static readonly Feature[] Open =
    {
        Feature.BasicDashboard, Feature.BasicWallets, Feature.BasicRates,
        Feature.CryptoModule, Feature.AdvancedAlerts, Feature.ApiAccess, Feature.MultiUser
    };

    private static readonly Feature[] Paid = Open.Concat(new[] { Feature.ExportData, Feature.Backtesting }).ToArray();

    private static readonly Dictionary<PlanType, PlanConfig> Plans = new()
    {
        [PlanType.Free] = Row(0, 0, 0, 0, 0, -1, -1, -1, -1, -1, Open),
        [PlanType.Pro] = Row(0, 0, 0, 0, 0, -1, -1, -1, -1, -1, Paid),
        [PlanType.SpendingPro] = Row(0, 0, 0, 0, 0, -1, -1, -1, -1, -1, Paid),
    };

    public static readonly IReadOnlyDictionary<PlanType, IReadOnlyList<Feature>> PlanFeatures =
        Plans.ToDictionary(p => p.Key, p => p.Value.Features);

    public static PlanConfig GetConfig(PlanType plan) => Plans[plan];

    public static PlanCategory GetCategoryForPlan(PlanType plan) => plan switch
    {
        PlanType.Free => PlanCategory.Free,
        PlanType.SpendingPro => PlanCategory.Spending,
        _ => PlanCategory.Trading
    };

    /// <summary>The plan's monthly limit of a metric; -1 for a metric it does not limit.</summary>
    public static int GetLimit(PlanType plan, string metricType) => metricType?.ToLowerInvariant() switch
    {
        "exports" => Plans[plan].MaxExportsPerMonth,
        _ => -1
    };

    private static PlanConfig Row(decimal monthly, decimal yearly, decimal lifetime, decimal listMonthly, decimal listYearly,
        int terminals, int wallets, int alerts, int apiCallsPerDay, int exportsPerMonth, Feature[] features) => new()
    {
        MonthlyPrice = monthly, YearlyPrice = yearly, LifetimePrice = lifetime,
        ListMonthlyPrice = listMonthly, ListYearlyPrice = listYearly,
        MaxTerminals = terminals, MaxWallets = wallets, MaxAlerts = alerts,
        MaxApiCallsPerDay = apiCallsPerDay, MaxExportsPerMonth = exportsPerMonth,
        Features = features
    };
}
