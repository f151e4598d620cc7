/*
 * Holds the response shapes for the subscription endpoints. SubscriptionController.GetPlans fills
 * PlanInfo from the PlanLimits configuration for each plan type. CheckFeature returns
 * FeatureCheckResult, and CheckLimit returns LimitCheckResult; both are built from IFeatureService
 * answers about the current user.
 */
using BusinessLogic.Features;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Plan information with pricing and features.
    /// </summary>
    public class PlanInfo
    {
        public PlanType PlanType { get; set; }
        /// <summary>
        /// GetPlans sets this to the PlanType enum member name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// GetPlans fills this from PlanLimits.GetCategoryForPlan as a string.
        /// </summary>
        public string Category { get; set; }
        public decimal MonthlyPrice { get; set; }
        public decimal YearlyPrice { get; set; }
        public decimal LifetimePrice { get; set; }
        /// <summary>
        /// These list prices are copied from the plan config next to MonthlyPrice and YearlyPrice;
        /// they are separate values.
        /// </summary>
        public decimal ListMonthlyPrice { get; set; }
        public decimal ListYearlyPrice { get; set; }
        public int MaxTerminals { get; set; }
        public int MaxWallets { get; set; }
        public int MaxAlerts { get; set; }
        public int MaxApiCallsPerDay { get; set; }
        public bool HasCryptoModule { get; set; }
        public bool HasAdvancedAlerts { get; set; }
        public bool HasApiAccess { get; set; }
        public bool HasExportData { get; set; }
        public bool HasBacktesting { get; set; }
        public bool HasMultiUser { get; set; }
        public bool HasPrioritySupport { get; set; }
        /// <summary>
        /// Names of the plan's Feature values. The list is empty when PlanLimits.PlanFeatures has
        /// no entry for the plan.
        /// </summary>
        public List<string> Features { get; set; }
    }

    /// <summary>
    /// Result of a feature access check.
    /// </summary>
    public class FeatureCheckResult
    {
        /// <summary>
        /// Echoes the caller's route text as typed, even when it does not parse to a Feature.
        /// </summary>
        public string Feature { get; set; }
        public bool HasAccess { get; set; }
    }

    /// <summary>
    /// Result of a limit check.
    /// </summary>
    public class LimitCheckResult
    {
        public string MetricType { get; set; }
        public bool IsWithinLimit { get; set; }
        public int CurrentUsage { get; set; }
        /// <summary>
        /// A value of -1 marks an unlimited metric, and IsUnlimited is derived from it.
        /// </summary>
        public int Limit { get; set; }
        public bool IsUnlimited { get; set; }
    }
}
