/*
 * Checks the support account and bug report routes. They are switched on by saving a Support.Token
 * setting through the program's SettingsService, and switched off by clearing it afterwards.
 */
using System.Net;
using Autofac;
using BusinessLogic.Services.Settings;
using BusinessObjects.BusinessObjects;
using Xunit;

namespace Tests;

[Collection("backend")]
public class SupportTests(BackendHost host)
{
    private static void SetToken(string token) => DallaVik.Program.Container.Resolve<SettingsService>()
        .Save(new SettingsSaveRequest([new SettingChange("Support.Token", token)]));

    [Fact]
    public async Task Bug_reports_are_filed_at_the_support_server_with_the_support_account()
    {
        // With no token saved, the account reports configured false.
        var none = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/support/account"));
        Assert.False(none.Value<bool>("configured"));

        SetToken("stand-in-support-token");
        try
        {
            var account = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/support/account"));
            Assert.True(account.Value<bool>("connected"));
            Assert.Equal("Stand-in support account", account.Value<string>("account"));

            var filed = await host.SendAsync(HttpMethod.Post, "/api/support/bug-report", new { Subject = "Crash", Message = "On start" });
            Assert.Equal(HttpStatusCode.OK, filed.StatusCode);
            var report = await BackendHost.ReadAsync(filed);
            Assert.True(report.Value<int>("id") > 0);
            // The url in the answer is fetched without a token and must hold the message that was
            // filed.
            var stored = await BackendHost.ReadAsync(await host.Client.GetAsync(report.Value<string>("url")));
            Assert.Equal("On start", stored.Value<string>("message"));

            var missing = await host.SendAsync(HttpMethod.Post, "/api/support/bug-report", new { Subject = "Crash" });
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            // A report without a Message is refused with 400 and an error naming the missing
            // field.
            Assert.Contains("message", (await BackendHost.ReadAsync(missing)).Value<string>("error"));
        }
        finally
        {
            // Clearing the token in finally keeps the other backend tests seeing the account
            // unconfigured, even when an assertion fails.
            SetToken("");
        }
    }
}
