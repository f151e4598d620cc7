/*
 * Answers what the current plan allows. Features come from the PlanLimits table for the plan, and
 * usage limits compare a monthly counter stored in the database with the plan's limit. The plan is
 * read from the licence service on each call and falls back to Free whenever the licence is not
 * active. Metric names are trimmed and lower-cased before use, and months are keyed as "yyyy-MM"
 * in UTC, so each UTC month counts from a fresh row.
 */
using System.Globalization;
using BusinessLogic.Repo.Domain;
using NHibernate.Linq;

namespace BusinessLogic.Features;

/// <summary>
/// The features and limits of the plan the licence gives; a licence that is not active counts as
/// Free, as RequiresPlanAttribute counts it. Usage is counted per metric and calendar month (UTC)
/// in the FeatureUsage table.
/// </summary>
public class FeatureService : IFeatureService
{
    private readonly ILicenseService license;

    public FeatureService(ILicenseService license)
    {
        this.license = license;
    }

    private PlanType CurrentPlan
    {
        get
        {
            var state = license.GetState();
            return state.IsActive ? state.Plan : PlanType.Free;
        }
    }

    public async Task<PlanStatus> GetPlanStatusAsync()
    {
        // Unlike CurrentPlan, this refreshes a stale licence first, so the status shown reflects a
        // current state.
        var state = await license.RefreshIfStaleAsync();
        var plan = state.IsActive ? state.Plan : PlanType.Free;
        return new PlanStatus
        {
            Plan = plan,
            Category = PlanLimits.GetCategoryForPlan(plan).ToString(),
            IsActive = state.IsActive,
            IsTrial = state.IsTrial,
            ExpiresAt = state.ExpiresAt,
            TrialDaysLeft = state.TrialDaysLeft,
            Features = PlanLimits.PlanFeatures[plan].Select(f => f.ToString()).ToList()
        };
    }

    public bool HasFeature(Feature feature) => PlanLimits.PlanFeatures[CurrentPlan].Contains(feature);

    public async Task<bool> IsWithinLimitAsync(string metricType) =>
        IsWithin(await GetCurrentUsageAsync(metricType), GetLimit(metricType));

    /// <summary>Below the limit, or no limit (-1).</summary>
    private static bool IsWithin(int usage, int limit) => limit == -1 || usage < limit;

    public Task<int> GetCurrentUsageAsync(string metricType)
    {
        var metric = Normalize(metricType);
        var month = CurrentMonth();
        // A metric with no row this month yields 0 through FirstOrDefault. The query runs
        // synchronously, and an already completed task is returned.
        return Task.FromResult(ConnectionHelper.WithSession(session => session.Query<DBFeatureUsage>()
            .Where(u => u.Metric == metric && u.Month == month).Select(u => u.Used).FirstOrDefault()));
    }

    public int GetLimit(string metricType) => PlanLimits.GetLimit(CurrentPlan, metricType);

    public IReadOnlyList<Feature> GetAvailableFeatures() => PlanLimits.PlanFeatures[CurrentPlan];

    public Task IncrementUsageAsync(string metricType, int amount)
    {
        var metric = Normalize(metricType);
        var month = CurrentMonth();
        ConnectionHelper.WithSession(session =>
        {
            using var tx = session.BeginTransaction();
            // The first increment of a month creates the row, starting from 0; two calls with
            // amount 3 leave 6. The read and the write share one transaction, so a failure before
            // Commit leaves the counter unchanged.
            var row = session.Query<DBFeatureUsage>().FirstOrDefault(u => u.Metric == metric && u.Month == month)
                      ?? new DBFeatureUsage { Metric = metric, Month = month };
            row.Used += amount;
            session.SaveOrUpdate(row);
            tx.Commit();
            return row.Used;
        });
        return Task.CompletedTask;
    }

    private static string Normalize(string metricType) => (metricType ?? "").Trim().ToLowerInvariant();

    /// <summary>
    /// The invariant culture keeps the key in the same digits and format whatever the machine's
    /// locale.
    /// </summary>
    private static string CurrentMonth() => DateTime.UtcNow.ToString("yyyy-MM", CultureInfo.InvariantCulture);
}
