using System.IdentityModel.Tokens.Jwt;
using System.Net;
using BusinessLogic;
using BusinessLogic.Features;
using BusinessLogic.Repo.Domain;
using DallaVik.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Linq;
using Xunit;

namespace Tests;

[Collection("backend")]
public class AuthTests(BackendHost host)
{
    /// <summary>
    /// With remote set, an X-Forwarded-For header from a documentation-range address is added; the
    /// assertions below expect the back end to treat such a request as not local.
    /// </summary>
    private Task<HttpResponseMessage> Login(string user, string password, bool remote = false)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/token") { Content = BackendHost.Json(new { UserName = user, Password = password }) };
        if (remote) request.Headers.Add("X-Forwarded-For", "203.0.113.7");
        return host.Client.SendAsync(request);
    }

    [Fact]
    public async Task Token_carries_the_claims_and_refuses_wrong_or_remote_default_credentials()
    {
        // ReadJwtToken only decodes the token without checking its signature, which is enough to
        // inspect the claims the back end put in.
        var claims = new JwtSecurityTokenHandler().ReadJwtToken(await host.TokenAsync()).Claims.ToDictionary(c => c.Type, c => c.Value);
        Assert.Equal("true", claims["can_view"]);
        Assert.Equal(BackendHost.Admin, claims["sub"]);
        Assert.Equal("ADMIN", claims["role"]);
        Assert.Equal("true", claims["can_delete"]);

        Assert.Equal(HttpStatusCode.Unauthorized, (await Login(BackendHost.Admin, "wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login("nobody@example.com", "test")).StatusCode);
        // The same default credentials that succeed locally are refused once the request appears
        // to come from elsewhere.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login(BackendHost.Admin, "test", remote: true)).StatusCode);

        var config = host.Factory.Services.GetRequiredService<IConfiguration>();
        // Changing the configuration key at run time lets the same request succeed; the finally
        // sets it back to "false", not to any earlier value, so later tests again see the refusal.
        config["AllowDefaultCredentials"] = "true";
        try { Assert.Equal(HttpStatusCode.OK, (await Login(BackendHost.Admin, "test", remote: true)).StatusCode); }
        finally { config["AllowDefaultCredentials"] = "false"; }
    }

    [Fact]
    public async Task Bootstrap_in_server_mode_answers_only_while_no_person_exists_and_only_on_sqlite()
    {
        // Bootstrap is refused while any person exists, and the seeded administrator is one.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/token/bootstrap")).StatusCode);

        // Deleting every person, including the seeded administrator, is what opens the bootstrap
        // route.
        ConnectionHelper.WithSession(session => session.Query<DBPerson>().Delete());
        try
        {
            var guest = await BackendHost.ReadAsync(await host.Client.GetAsync("/api/token/bootstrap"));
            Assert.Equal("guest", guest.Value<string>("userName"));
            Assert.Equal("ADMIN", guest.Value<string>("privilege"));

            // With the static flag cleared, the route refuses even though no person exists.
            ConnectionHelper.isSqlite = false;
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/token/bootstrap")).StatusCode);
        }
        finally
        {
            // The flag is restored before RunStartupChecks runs, so those checks run in SQLite
            // mode.
            ConnectionHelper.isSqlite = true;
            DallaVik.Startup.RunStartupChecks();
        }
    }

    [Fact]
    public async Task Register_validates_the_person_and_levels_is_not_implemented()
    {
        // A valid registration answers 200 with an empty body.
        var ok = await host.Client.PostAsync("/api/Person/Register", BackendHost.Json(new { Mail = "new@example.com" }));
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.Equal("", await ok.Content.ReadAsStringAsync());

        var bad = await host.Client.PostAsync("/api/Person/Register", BackendHost.Json(new { Mail = "not-a-mail" }));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        // The 400 body names the field that failed validation.
        Assert.Contains("Mail", await bad.Content.ReadAsStringAsync());

        // 501 is Not Implemented.
        Assert.Equal((HttpStatusCode)501, (await host.Client.GetAsync("/api/levels/BTCUSDT")).StatusCode);
    }

    [Fact]
    public async Task License_is_unlicensed_and_every_activation_import_and_release_is_refused()
    {
        var status = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/license/status"));
        Assert.Equal("Unlicensed", status.Value<string>("kind"));
        Assert.False(status.Value<bool>("isActive"));
        Assert.Equal(PlanType.Free, RequiresPlanAttribute.CurrentPlan());

        var activate = await host.SendAsync(HttpMethod.Post, "/api/license/activate", new { LicenseKey = "AB12-CD34-EF56" });
        Assert.Equal(HttpStatusCode.BadRequest, activate.StatusCode);
        var refused = await BackendHost.ReadAsync(activate);
        Assert.Equal("Invalid", refused["state"].Value<string>("kind"));
        // The middle group of the key is masked, so "AB12-CD34-EF56" comes back as
        // "AB12-****-EF56".
        Assert.Equal("AB12-****-EF56", refused["state"].Value<string>("licenseKey"));
        Assert.Contains("refuses", refused.Value<string>("error"));

        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/license/import", new { Token = "abc.def" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadGateway, (await host.SendAsync(HttpMethod.Post, "/api/license/deactivate")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/license/activate", new { LicenseKey = " " })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/license/import", new { Token = "" })).StatusCode);
    }

    [Fact]
    public async Task License_actions_need_the_admin_policy()
    {
        // The USER person is added only if it is missing, so the test can run again against the
        // same database; Flush writes it before the login below.
        ConnectionHelper.WithSession(session =>
        {
            if (!session.Query<DBPerson>().Any(p => p.Mail == "user@example.com"))
                session.Save(new DBPerson { Mail = "user@example.com", Privilege = "USER", Password = PasswordHash.Hash("secret") });
            session.Flush();
            return true;
        });
        var token = await host.TokenAsync("user@example.com", "secret");

        // A plain user may read the status but is forbidden to activate, and with no token the
        // request is unauthorized.
        Assert.Equal(HttpStatusCode.OK, (await host.SendAsync(HttpMethod.Get, "/api/license/status", token: token)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Post, "/api/license/activate", new { LicenseKey = "K" }, token)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/license/status")).StatusCode);
    }
}
