namespace BusinessLogic.Features;

/// <summary>
/// What the current plan allows: its features and its monthly usage limits per metric.
/// </summary>
public interface IFeatureService
{
    Task<PlanStatus> GetPlanStatusAsync();

    bool HasFeature(Feature feature);

    /// <summary>True while this month's usage of the metric is below its limit, or it has none.</summary>
    Task<bool> IsWithinLimitAsync(string metricType);

    Task<int> GetCurrentUsageAsync(string metricType);

    /// <summary>-1 for an unlimited metric.</summary>
    int GetLimit(string metricType);

    IReadOnlyList<Feature> GetAvailableFeatures();

    Task IncrementUsageAsync(string metricType, int amount);
}
