/*
 * Drives the spending endpoints over HTTP against the shared back end. It checks accounts,
 * categories, transactions, the monthly overview, payee suggestions, plan gating and sign-in
 * rules. Most calls go through Ok, which fails the test with the method, URL, status code and body
 * whenever the answer is not 200, and hands back the parsed JSON. The tests share one database
 * through the backend collection. So they create their own categories, mostly use dates in years
 * of their own, and check their own ids or the first few entries rather than whole lists.
 */
using System.Net;
using BusinessLogic;
using BusinessLogic.Repo.Domain;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>The spending jobs through the hosted back end, signed in as the seeded administrator.</summary>
[Collection("backend")]
public class SpendingTests(BackendHost host)
{
    /// <summary>The answer of a call that must succeed.</summary>
    internal static async Task<JToken> Ok(BackendHost host, HttpMethod method, string url, object body = null, string token = null)
    {
        // The instance overload below passes a null token, and that is the path the tests signed
        // in as the seeded administrator take; only the last test passes a token of its own.
        var response = await host.SendAsync(method, url, body, token);
        // The message carries the status as a number and the raw body, so a failure shows the
        // server's error text.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method} {url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await BackendHost.ReadAsync(response);
    }

    /// <summary>
    /// Binds the primary-constructor host so tests can call Ok without passing it.
    /// </summary>
    private Task<JToken> Ok(HttpMethod method, string url, object body = null) => Ok(host, method, url, body);

    /// <summary>
    /// Takes the id of the first listed account; the first test shows that the seeded person has
    /// exactly one.
    /// </summary>
    private async Task<int> AccountId() => (await Ok(HttpMethod.Get, "/api/spending/accounts"))[0].Value<int>("id");

    [Fact]
    public async Task Accounts_give_the_seeded_person_one_account_with_its_balance()
    {
        var accounts = await Ok(HttpMethod.Get, "/api/spending/accounts");
        var account = Assert.Single(accounts);
        Assert.Equal("Cash", account.Value<string>("name"));

        // A credit of 40.5 must raise the balance: if the listed balance was 100, both the saved
        // answer's accountBalance and the next listing must read 140.5.
        var saved = await Ok(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account.Value<int>("id"), Amount = 40.5m, Direction = "Credit" });
        var balance = account.Value<decimal>("balance") + 40.5m;
        Assert.Equal(balance, saved.Value<decimal>("accountBalance"));
        Assert.Equal(balance, (await Ok(HttpMethod.Get, "/api/spending/accounts"))[0].Value<decimal>("balance"));
    }

    [Fact]
    public async Task Categories_are_created_renamed_archived_and_reordered()
    {
        var rent = await Ok(HttpMethod.Post, "/api/spending/categories", new { Name = "Rnt" });
        // Posting with an Id renames the existing category instead of making a new one, and the
        // name is trimmed, so " Rent " comes back as Rent.
        rent = await Ok(HttpMethod.Post, "/api/spending/categories", new { Id = rent.Value<int>("id"), Name = " Rent " });
        Assert.Equal("Rent", rent.Value<string>("name"));
        var fun = await Ok(HttpMethod.Post, "/api/spending/categories", new { Name = "Fun" });
        int rentId = rent.Value<int>("id"), funId = fun.Value<int>("id");

        // Archiving hides the category from the default list, but includeArchived still returns it
        // flagged archived; archived=false on the same route brings it back.
        await Ok(HttpMethod.Post, $"/api/spending/categories/{funId}/archive");
        Assert.DoesNotContain(await Ok(HttpMethod.Get, "/api/spending/categories"), c => c.Value<int>("id") == funId);
        Assert.Contains(await Ok(HttpMethod.Get, "/api/spending/categories?includeArchived=true"), c => c.Value<int>("id") == funId && c.Value<bool>("archived"));
        await Ok(HttpMethod.Post, $"/api/spending/categories/{funId}/archive?archived=false");
        Assert.Contains(await Ok(HttpMethod.Get, "/api/spending/categories"), c => c.Value<int>("id") == funId);

        // Reorder takes ids in the wanted order; only the first two entries of the answer are
        // checked, because categories made by other tests in the shared database may follow them.
        var ordered = (await Ok(HttpMethod.Post, "/api/spending/categories/reorder", new[] { funId, rentId })).Select(c => c.Value<int>("id")).ToList();
        Assert.Equal([funId, rentId], ordered.Take(2));
        // A whitespace-only name is refused with 400, checked through SendAsync because Ok would
        // fail the test.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/spending/categories", new { Name = " " })).StatusCode);
    }

    [Fact]
    public async Task Transactions_are_created_updated_and_listed()
    {
        var account = await AccountId();
        // With no Status given, the transaction is stored as Posted; the answer wraps it under
        // transaction.
        var created = await Ok(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 12m, Payee = "Kiosk", Date = "2002-02-02" });
        var id = created["transaction"].Value<int>("id");
        Assert.Equal("Posted", created["transaction"].Value<string>("status"));
        // The amount moving from 12 to 13 in the answer shows the PUT was kept for this id.
        var updated = await Ok(HttpMethod.Put, $"/api/spending/transactions/{id}", new { AccountId = account, Amount = 13m, Payee = "Kiosk Nord", Date = "2002-02-02" });
        Assert.Equal(13m, updated["transaction"].Value<decimal>("amount"));

        // The lowercase text kiosk still finds payee Kiosk Nord, and the to date 2002-02-02
        // includes transactions on that day.
        var page = await Ok(HttpMethod.Get, $"/api/spending/transactions?text=kiosk&accountId={account}&from=2002-02-01&to=2002-02-02");
        Assert.Equal(id, Assert.Single(page["items"]).Value<int>("id"));
        Assert.Equal(1, page.Value<int>("total"));


        // A missing AccountId and a missing Amount are each refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/spending/transactions", new { Amount = 5m })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account })).StatusCode);
    }

    [Fact]
    public async Task Overview_sums_a_months_posted_transactions_per_category()
    {
        var account = await AccountId();
        var food = (await Ok(HttpMethod.Post, "/api/spending/categories", new { Name = "Food" })).Value<int>("id");
        // Add posts one transaction in the account, with Debit and 2003-03-10 as defaults, and
        // returns its id, so each line below varies only what it tests.
        async Task<int> Add(decimal amount, string direction = "Debit", int? category = null, string date = "2003-03-10", string status = null) =>
            (await Ok(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = amount, Direction = direction, CategoryId = category, Date = date, Status = status }))["transaction"].Value<int>("id");
        await Add(1000m, "Credit");
        await Add(30m, category: food);
        await Add(20.25m, category: food, date: "2003-03-31");
        await Add(5m);
        // Only posted March transactions count: the Pending 7, the April 9 and the 11 voided right
        // after creation are all left out.
        await Add(7m, status: "Pending");
        await Add(9m, date: "2003-04-01");
        await Ok(HttpMethod.Post, $"/api/spending/transactions/{await Add(11m, category: food)}/void");

        var month = await Ok(HttpMethod.Get, "/api/spending/overview?month=2003-03");
        Assert.Equal(1000m, month.Value<decimal>("income"));
        // Spending is 30 + 20.25 + 5 = 55.25, and net is income minus spending, 1000 − 55.25 =
        // 944.75; the 31st still falls in March.
        Assert.Equal(55.25m, month.Value<decimal>("spending"));
        Assert.Equal(944.75m, month.Value<decimal>("net"));
        var first = month["categories"][0];
        // Food has 30 + 20.25 = 50.25 spent and no income, so its net is −50.25; the second entry
        // can only come from the uncategorized credit and 5 debit.
        Assert.Equal((food, "Food", 50.25m, -50.25m), (first.Value<int>("categoryId"), first.Value<string>("name"), first.Value<decimal>("spending"), first.Value<decimal>("net")));
        Assert.Equal(2, month["categories"].Count());

        // Without a month, the overview uses the current local month in yyyy-MM form; a month not
        // in that form is refused with 400.
        Assert.Equal(DateTime.Today.ToString("yyyy-MM"), (await Ok(HttpMethod.Get, "/api/spending/overview")).Value<string>("month"));
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Get, "/api/spending/overview?month=March")).StatusCode);
    }

    [Fact]
    public async Task Suggest_gives_the_category_and_amount_last_used_for_the_payee()
    {
        var account = await AccountId();
        var cafe = (await Ok(HttpMethod.Post, "/api/spending/categories", new { Name = "Cafe" })).Value<int>("id");
        // The Cafe purchase is posted first but dated later, and the earlier-dated 3 has no
        // category, so the suggestion follows the date rather than the insertion order.
        await Ok(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 8m, Payee = "Corner Bakery", CategoryId = cafe, Date = "2004-01-02" });
        await Ok(HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 3m, Payee = "Corner Bakery", Date = "2004-01-01" });

        // The payee is sent in lowercase and still matches Corner Bakery.
        var suggestion = await Ok(HttpMethod.Get, "/api/spending/suggest?payee=corner%20bakery");
        Assert.Equal((cafe, 8m), (suggestion.Value<int>("categoryId"), suggestion.Value<decimal>("amount")));
        // An unknown payee still answers 200, with a null category and a null amount.
        var none = await Ok(HttpMethod.Get, "/api/spending/suggest?payee=Nobody");
        Assert.Null(none.Value<int?>("categoryId"));
        Assert.Null(none.Value<decimal?>("amount"));
    }

    [Fact]
    public async Task SpendingPro_and_Backtest_endpoints_answer_plan_required_on_the_Free_plan()
    {
        // The seeded administrator is on the Free plan here, so both a SpendingPro route and a
        // Backtest route answer 403 with the problem title Plan required.
        foreach (var url in new[] { "/api/spending/budgets", "/api/backtest/engines" })
        {
            var response = await host.SendAsync(HttpMethod.Get, url);
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("Plan required", (await BackendHost.ReadAsync(response)).Value<string>("title"));
        }
    }

    [Fact]
    public async Task Without_a_user_it_answers_401_and_for_a_retired_or_unknown_user_403()
    {
        // host.Client sends no token at all, which answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/spending/accounts")).StatusCode);

        var mail = $"{Guid.NewGuid():N}@example.com";
        // A person with a unique mail and a hashed password is saved straight to the database, so
        // that a real sign-in can issue a token for it.
        ConnectionHelper.WithSession(session => session.Save(new DBPerson { Mail = mail, Privilege = "USER", Password = PasswordHash.Hash("secret") }));
        var token = await host.TokenAsync(mail, "secret");
        Assert.Equal(HttpStatusCode.OK, (await host.SendAsync(HttpMethod.Get, "/api/spending/accounts", token: token)).StatusCode);

        // Retiring the person in the database turns the same token to 403, so the person's record
        // is checked on each request, not only when the token is issued.
        ConnectionHelper.WithSession(session => session.CreateQuery("update DBPerson set Retired = true where Mail = :mail").SetParameter("mail", mail).ExecuteUpdate());
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Get, "/api/spending/accounts", token: token)).StatusCode);
        // After the row is deleted, the same token answers 403 on another spending route.
        ConnectionHelper.WithSession(session => session.CreateQuery("delete DBPerson where Mail = :mail").SetParameter("mail", mail).ExecuteUpdate());
        Assert.Equal(HttpStatusCode.Forbidden, (await host.SendAsync(HttpMethod.Get, "/api/spending/categories", token: token)).StatusCode);
    }
}
