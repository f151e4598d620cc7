/*
 * Covers the settings API: the schema, saving through PUT /api/settings, how secrets read back,
 * and validation that rejects a whole batch when one change is bad. Results are checked over HTTP
 * and through SettingsService and XTradeConfig. The first test restores CryptoAPIKey and
 * PrimaryCryptoSource in a finally block, because the crypto tests expect an empty
 * PrimaryCryptoSource.
 */
using System.Net;
using Autofac;
using BusinessLogic;
using BusinessLogic.Services.Settings;
using BusinessObjects.BusinessObjects;
using DallaVik.Controllers;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Tests;

[Collection("backend")]
public class SettingsTests(BackendHost host)
{
    /// <summary>
    /// Resolved from the container on each access.
    /// </summary>
    private static SettingsService Settings => DallaVik.Program.Container.Resolve<SettingsService>();

    /// <summary>
    /// The params array is wrapped as the Changes list of the request body.
    /// </summary>
    private Task<HttpResponseMessage> Put(params object[] changes) =>
        host.SendAsync(HttpMethod.Put, "/api/settings", new { Changes = changes });

    [Fact]
    public async Task Settings_list_their_schema_and_values_save_and_feed_the_crypto_key()
    {
        var schema = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/settings/schema"));
        var keys = schema.Select(d => d.Value<string>("key")).ToList();
        Assert.Contains("PrimaryCryptoSource", keys);
        Assert.Contains("Telegram.BotToken", keys);
        Assert.Contains("Support.Token", keys);
        // Jwt:Key is listed with AppSettings as its source.
        Assert.Equal("AppSettings", schema.Single(d => d.Value<string>("key") == "Jwt:Key").Value<string>("source"));

        try
        {
            // The key is sent with surrounding spaces. Coinbase as primary source is saved with
            // status 200, yet still produces a warning for that key.
            var saved = await Put(new { Key = "CryptoAPIKey", Value = " k-123 " }, new { Key = "PrimaryCryptoSource", Value = "Coinbase", Description = "test" });
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.NotNull((await BackendHost.ReadAsync(saved))["warnings"]["PrimaryCryptoSource"]);

            var snapshot = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/settings"));
            var secret = snapshot["values"].Single(v => v.Value<string>("key") == "CryptoAPIKey");
            // A secret reads back as a null value with isSet true, and the advanced list holds no
            // value for it either.
            Assert.Null(secret.Value<string>("value"));
            Assert.True(secret.Value<bool>("isSet"));
            Assert.Equal("Coinbase", snapshot["values"].Single(v => v.Value<string>("key") == "PrimaryCryptoSource").Value<string>("value"));
            Assert.Null(snapshot["advanced"].Single(r => r.Value<string>("propertyname") == "CryptoAPIKey").Value<string>("value"));
            Assert.Equal("test", snapshot["advanced"].Single(r => r.Value<string>("propertyname") == "PrimaryCryptoSource").Value<string>("description"));

            // CryptoAccessAttribute reads the saved key through XTradeConfig.
            Assert.Equal("k-123", XTradeConfig.Self().CryptoAPIKey);
            // CryptoAccessAttribute lets a request through only when its X-Crypto-API-Key header
            // equals the saved key.
            var http = new DefaultHttpContext();
            http.Request.Headers["X-Crypto-API-Key"] = "k-123";
            Assert.True(CryptoAccessAttribute.IsAuthorized(http));
            http.Request.Headers["X-Crypto-API-Key"] = "other";
            Assert.False(CryptoAccessAttribute.IsAuthorized(http));
        }
        finally
        {
            await Put(new { Key = "CryptoAPIKey", Value = "" }, new { Key = "PrimaryCryptoSource", Value = "" });
        }
        // Saving an empty value clears the key to null.
        Assert.Null(XTradeConfig.Self().CryptoAPIKey);

        // A body without Changes is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Put, "/api/settings", new { })).StatusCode);
        var zones = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/settings/timezones"));
        Assert.Contains(zones, z => z.Value<string>("id") == TimeZoneInfo.Utc.Id);
    }

    [Fact]
    public async Task Save_keeps_nothing_when_any_change_is_invalid()
    {
        var response = await Put(
            new { Key = "Telegram.ChatId", Value = "42" },
            new { Key = "UpdateCheck.IntervalHours", Value = "721" },
            new { Key = "KuCoinRiskAccountId", Value = "1.5" },
            new { Key = "EnabledLocalCrypto", Value = "yes" },
            new { Key = "Database", Value = "other.db" },
            new { Key = "NoSuchSetting", Value = "1" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var errors = (await BackendHost.ReadAsync(response))["errors"];
        // Errors are keyed by setting name in request order, and the valid ChatId has no entry.
        Assert.Equal(["UpdateCheck.IntervalHours", "KuCoinRiskAccountId", "EnabledLocalCrypto", "Database", "NoSuchSetting"],
            errors.Children<Newtonsoft.Json.Linq.JProperty>().Select(p => p.Name));
        // Nothing was kept: ChatId is unset and IntervalHours keeps its 24.
        Assert.Null(Settings.GetValue("Telegram.ChatId"));
        Assert.Equal("24", Settings.GetValue("UpdateCheck.IntervalHours"));
    }
}
