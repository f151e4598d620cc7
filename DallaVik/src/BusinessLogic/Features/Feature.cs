namespace BusinessLogic.Features;

/// <summary>
/// What a plan can include: the basic features every plan has, and one per plan flag
/// (PlanConfig.HasCryptoModule and the rest).
/// </summary>
public enum Feature
{
    BasicDashboard,
    BasicWallets,
    BasicRates,
    CryptoModule,
    AdvancedAlerts,
    ApiAccess,
    ExportData,
    Backtesting,
    MultiUser,
    PrioritySupport
}
