/*
 * Drives the update endpoints through the shared backend host. A forced check must report 1.1.0 as
 * the latest version and as available, status must then show that same version, and the scheduler
 * must hold the update-check job. It then saves and reads back settings and checks that a bad
 * interval is rejected.
 */
using System.Net;
using BusinessLogic;
using BusinessLogic.Services;
using Xunit;

namespace Tests;

[Collection("backend")]
public class UpdateTests(BackendHost host)
{
    [Fact]
    public async Task Update_check_asks_the_feed_and_its_settings_keep_their_range()
    {
        var checkedNow = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Post, "/api/update/check"));
        Assert.Equal("1.1.0", checkedNow.Value<string>("latestVersion"));
        Assert.True(checkedNow.Value<bool>("updateAvailable"));
        var status = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/update/status"));
        Assert.Equal("1.1.0", status.Value<string>("latestVersion"));
        Assert.True(await QuartzServer.Server.Scheduler.CheckExists(UpdateCheckJob.Key));

        try
        {
            var saved = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Put, "/api/update/settings", new { Enabled = false, IntervalHours = 48 }));
            Assert.False(saved.Value<bool>("enabled"));
            Assert.Equal(48, saved.Value<int>("intervalHours"));
            // A body carrying only IntervalHours 0 must get 400, so zero is below the accepted
            // interval range.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Put, "/api/update/settings", new { IntervalHours = 0 })).StatusCode);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests sharing this host see updates
            // enabled every 24 hours.
            await host.SendAsync(HttpMethod.Put, "/api/update/settings", new { Enabled = true, IntervalHours = 24 });
        }
    }
}
