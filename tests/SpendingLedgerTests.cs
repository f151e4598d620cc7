/*
 * Checks the spending ledger's rules over /api/spending: transaction status changes, balances,
 * paging and filters, and isolation between people. Each test creates a new person with one
 * account directly in the database, logs in for a token, and from then on works only over HTTP. Ok
 * passes the person's token to SpendingTests.Ok and is used where the JSON reply is read. Status
 * returns only the status code for calls that are expected to fail. A fresh person keeps balances,
 * totals and pages free of other tests' rows.
 */
using System.Net;
using BusinessLogic;
using BusinessLogic.Repo.Domain;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>The ledger's rules, each on a person of its own with one account.</summary>
[Collection("backend")]
public class SpendingLedgerTests(BackendHost host)
{
    private async Task<(string Token, int Account)> NewPerson()
    {
        // A GUID in the mail makes each person unique across test runs.
        var mail = $"{Guid.NewGuid():N}@example.com";
        var account = ConnectionHelper.WithSession(session =>
        {
            // The account needs the person's id, so the person is saved first.
            var person = new DBPerson { Mail = mail, Privilege = "USER", Password = PasswordHash.Hash("secret") };
            session.Save(person);
            var row = new DBAccount { Description = "Wallet", PersonId = person.Id };
            session.Save(row);
            return row.Id;
        });
        return (await host.TokenAsync(mail, "secret"), account);
    }

    private Task<JToken> Ok(string token, HttpMethod method, string url, object body = null) => SpendingTests.Ok(host, method, url, body, token);

    private async Task<HttpStatusCode> Status(string token, HttpMethod method, string url, object body = null) =>
        (await host.SendAsync(method, url, body, token)).StatusCode;

    [Fact]
    public async Task Pending_may_be_confirmed_skipped_or_voided_posted_only_voided_and_only_posted_counts()
    {
        var (token, account) = await NewPerson();
        async Task<JToken> Create(decimal amount, string status) =>
            await Ok(token, HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = amount, Direction = "Credit", Status = status });
        string Url(JToken saved, string action = "") => $"/api/spending/transactions/{saved["transaction"].Value<int>("id")}{action}";

        // A null status creates a posted transaction, which counts toward the balance at once.
        var posted = await Create(10m, null);
        Assert.Equal(10m, posted.Value<decimal>("accountBalance"));
        // A posted transaction cannot be confirmed or skipped, only voided once, and once voided
        // it cannot be edited.
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, Url(posted, "/confirm")));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, Url(posted, "/skip")));
        await Ok(token, HttpMethod.Post, Url(posted, "/void"));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, Url(posted, "/void")));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Put, Url(posted), new { AccountId = account, Amount = 1m }));

        var pending = await Create(4m, "Pending");
        // The balance is 0 because the posted 10 was voided and pending amounts do not count.
        // Confirming then adds the 4.
        Assert.Equal(0m, pending.Value<decimal>("accountBalance"));
        Assert.Equal(4m, (await Ok(token, HttpMethod.Post, Url(pending, "/confirm"))).Value<decimal>("accountBalance"));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, Url(pending, "/confirm")));

        var skipped = await Create(3m, "Pending");
        await Ok(token, HttpMethod.Post, Url(skipped, "/skip"));
        // A skipped transaction is final: confirm, skip and void are all refused.
        foreach (var action in new[] { "/confirm", "/skip", "/void" })
            Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, Url(skipped, action)));
        await Ok(token, HttpMethod.Post, Url(await Create(2m, "Pending"), "/void"));

        // Of 10 (voided), 4 (confirmed), 3 (skipped) and 2 (voided), only the 4 counts.
        Assert.Equal(4m, (await Ok(token, HttpMethod.Get, "/api/spending/accounts"))[0].Value<decimal>("balance"));
        // A transaction cannot be created as Void, and a negative amount is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 1m, Status = "Void" }));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(token, HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = -1m }));
    }

    [Fact]
    public async Task A_page_holds_the_newest_first_and_the_total_counts_every_match()
    {
        var (token, account) = await NewPerson();
        var category = (await Ok(token, HttpMethod.Post, "/api/spending/categories", new { Name = "Bills" })).Value<int>("id");
        // Creates amounts 1 to 5 on consecutive days with payee Shop n. The even days, 2 and 4,
        // get the category.
        for (var day = 1; day <= 5; day++)
            await Ok(token, HttpMethod.Post, "/api/spending/transactions",
                new { AccountId = account, Amount = day, Payee = $"Shop {day}", Date = $"2005-01-0{day}", CategoryId = day % 2 == 0 ? category : (int?)null });

        async Task<(int Total, string Payees)> Page(string query)
        {
            var page = await Ok(token, HttpMethod.Get, "/api/spending/transactions?" + query);
            return (page.Value<int>("total"), string.Join(", ", page["items"].Select(t => t.Value<string>("payee"))));
        }
        // Newest first gives Shop 5, 4, 3, 2, 1. Skipping 1 and taking 2 leaves Shop 4 and Shop 3,
        // while the total still counts all 5.
        Assert.Equal((5, "Shop 4, Shop 3"), await Page("skip=1&take=2"));
        // Skipping past the end leaves no items, but the total stays 5.
        Assert.Equal((5, ""), await Page("skip=5&take=2"));
        Assert.Equal(2, (await Page($"categoryId={category}")).Total);
        // Both ends of the date range are inclusive.
        Assert.Equal((2, "Shop 3, Shop 2"), await Page("from=2005-01-02&to=2005-01-03"));
        // The text search ignores case.
        Assert.Equal((1, "Shop 5"), await Page("text=shop 5"));
    }

    [Fact]
    public async Task Another_persons_ids_are_not_found_and_not_listed()
    {
        var (token, account) = await NewPerson();
        var category = (await Ok(token, HttpMethod.Post, "/api/spending/categories", new { Name = "Private" })).Value<int>("id");
        var txn = (await Ok(token, HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 9m, Payee = "Secret", CategoryId = category }))["transaction"].Value<int>("id");
        // The admin is a different person, with an account of its own.
        var admin = await host.TokenAsync();

        // Acting on another person's transaction is refused, just as for an id that does not
        // exist.
        foreach (var action in new[] { "void", "confirm", "skip" })
            Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, $"/api/spending/transactions/{txn}/{action}"));
        var adminAccount = (await Ok(admin, HttpMethod.Get, "/api/spending/accounts"))[0].Value<int>("id");
        var rejected = await host.SendAsync(HttpMethod.Put, $"/api/spending/transactions/{txn}", new { AccountId = adminAccount, Amount = 1m }, admin);
        Assert.Contains("not found", (await BackendHost.ReadAsync(rejected)).Value<string>("detail"));
        // Another person's account or category cannot be used, edited, archived or reordered.
        Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, "/api/spending/transactions", new { AccountId = account, Amount = 1m }));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, "/api/spending/transactions", new { AccountId = adminAccount, Amount = 1m, CategoryId = category }));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, "/api/spending/categories", new { Id = category, Name = "Mine" }));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, $"/api/spending/categories/{category}/archive"));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(admin, HttpMethod.Post, "/api/spending/categories/reorder", new[] { category }));

        Assert.DoesNotContain(await Ok(admin, HttpMethod.Get, "/api/spending/accounts"), a => a.Value<int>("id") == account);
        Assert.DoesNotContain(await Ok(admin, HttpMethod.Get, "/api/spending/categories?includeArchived=true"), c => c.Value<int>("id") == category);
        // The admin's search and payee suggestion find nothing from the other person's data.
        Assert.Equal(0, (await Ok(admin, HttpMethod.Get, "/api/spending/transactions?text=Secret")).Value<int>("total"));
        Assert.Null((await Ok(admin, HttpMethod.Get, "/api/spending/suggest?payee=Secret")).Value<int?>("categoryId"));

        // The owner still sees the transaction as Posted and unchanged after every refused
        // attempt.
        var own = Assert.Single((await Ok(token, HttpMethod.Get, "/api/spending/transactions"))["items"]);
        Assert.Equal(("Posted", "Secret", 9m), (own.Value<string>("status"), own.Value<string>("payee"), own.Value<decimal>("amount")));
        Assert.Equal("Private", Assert.Single(await Ok(token, HttpMethod.Get, "/api/spending/categories")).Value<string>("name"));
    }
}
