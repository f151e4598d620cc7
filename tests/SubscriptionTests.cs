/*
 * Checks the subscription routes of the shared back end on the Free plan. It also checks the
 * monthly usage counting of the feature service resolved from the program's container. Get
 * prefixes /api/subscription/ and parses the answer without checking its status.
 */
using Autofac;
using BusinessLogic;
using BusinessLogic.Features;
using BusinessLogic.Repo.Domain;
using Xunit;

namespace Tests;

[Collection("backend")]
public class SubscriptionTests(BackendHost host)
{
    private async Task<Newtonsoft.Json.Linq.JToken> Get(string url) =>
        await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/subscription/" + url));

    [Fact]
    public async Task Subscription_answers_the_free_plan_with_its_features_and_limits()
    {
        var status = await Get("status");
        Assert.Equal("Free", status.Value<string>("planName"));
        Assert.False(status.Value<bool>("isActive"));

        // Plans are fetched without a token and come back in the order Free, Pro, SpendingPro.
        var plans = await BackendHost.ReadAsync(await host.Client.GetAsync("/api/subscription/plans"));
        Assert.Equal(["Free", "Pro", "SpendingPro"], plans.Select(p => p.Value<string>("name")));
        Assert.False(plans[0].Value<bool>("hasBacktesting"));
        Assert.True(plans[1].Value<bool>("hasBacktesting"));
        Assert.Equal("Spending", plans[2].Value<string>("category"));

        // The lowercase name cryptomodule is granted; a feature name not known at all is denied
        // and echoed back.
        Assert.True((await Get("feature/cryptomodule")).Value<bool>("hasAccess"));
        Assert.False((await Get("feature/Backtesting")).Value<bool>("hasAccess"));
        var unknown = await Get("feature/NoSuchFeature");
        Assert.False(unknown.Value<bool>("hasAccess"));
        Assert.Equal("NoSuchFeature", unknown.Value<string>("feature"));

        var limit = await Get("limit/exports");
        Assert.True(limit.Value<bool>("isUnlimited"));
        Assert.True(limit.Value<bool>("isWithinLimit"));

        var features = (await Get("features")).Values<string>().ToList();
        Assert.Contains("BasicDashboard", features);
        Assert.DoesNotContain("Backtesting", features);
    }

    [Fact]
    public async Task Usage_is_counted_per_month_against_the_limit()
    {
        var features = DallaVik.Program.Container.Resolve<IFeatureService>();
        var before = await features.GetCurrentUsageAsync("test-metric");
        // These metric names differ only in case and still add to one count, so 2 + 1 raises it by
        // 3 from whatever it was before.
        await features.IncrementUsageAsync("Test-Metric", 2);
        await features.IncrementUsageAsync("test-metric", 1);
        Assert.Equal(before + 3, await features.GetCurrentUsageAsync("test-metric"));

        // Last month's usage does not count.
        ConnectionHelper.WithSession(session =>
        {
            // The row is dated last month in UTC yyyy-MM form, so it must not count toward the
            // current month; Flush writes it before the session closes.
            session.Save(new DBFeatureUsage { Metric = "old-metric", Month = DateTime.UtcNow.AddMonths(-1).ToString("yyyy-MM"), Used = 5 });
            session.Flush();
            return true;
        });
        Assert.Equal(0, await features.GetCurrentUsageAsync("old-metric"));
    }
}
