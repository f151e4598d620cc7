/*
 * Runs the Tron wallet and transaction library against a local TronGrid host built by StandInHost,
 * started once for the test class. The fixture points the library there through the TRONGRID_URL
 * variable and the static ApiConnection settings. All tests share those settings, so a test that
 * changes them must put them back. Balances, fees and histories come from that host's data. Each
 * sending test uses a fresh random address, so every run finds the recipient empty.
 */
using Microsoft.AspNetCore.Builder;
using Key = NBitcoin.Key;
using StandIns;
using TronDotNet;
using TronDotNet.Node;
using TronDotNet.Objects;
using Xunit;

namespace Tests;

// The TronGrid stand-in, in-process on a free loopback port, with the library pointed at it.
public sealed class TronGridStandIn : IAsyncLifetime
{
    private WebApplication app;

    public async Task InitializeAsync()
    {
        // Port 0 picks a free port; the real address is read from app.Urls after start.
        app = StandInHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        Environment.SetEnvironmentVariable("TRONGRID_URL", app.Urls.First() + "/trongrid/");
        // ApiKey and Network are static, so setting them here covers every test in the class.
        ApiConnection.ApiKey = "stand-in";
        ApiConnection.Network = ApiConnection.Networks.Mainnet;
    }

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("TRONGRID_URL", null);
        await app.DisposeAsync();
    }
}

// The network jobs. Sender is funded in data/trongrid.json and only sends to fresh addresses;
// Holder holds TRX and all three tokens and is never written to.
public class TronGridTests : IClassFixture<TronGridStandIn>
{
    private const string Holder = "TWDay5rreQim8L7JG7qGms94kp3FNQgKh8";
    /// <summary>
    /// Sender is account 0 of the entropy used by the wallet tests, so its key and address are the
    /// ones derived there.
    /// </summary>
    private static readonly (string Mnemonic, string PrivateKey, string Address) Sender = TronWalletTests.Reference(TronWalletTests.Entropy, 0);

    /// <summary>
    /// A new random key on each call, so the address starts with no history or balance.
    /// </summary>
    private static string Fresh() => TronWalletTests.Address(new Key().PubKey);

    [Fact]
    public async Task Balance_lists_TRX_and_every_known_token_and_an_unknown_address_has_none()
    {
        var balance = await new TronWallet().GetBalance(Holder);

        Assert.True(balance.Sucsses, balance.ErrorData.ErrorMsg);
        Assert.Equal(new[] { new CoinBalance("TRX", 1234.56789), new("USDT", 250), new("USDC", 7.5), new("BTC", 0.12345678) }, balance.Data);
        // An unknown address lists TRX and USDT at zero and no other token.
        Assert.Equal(new[] { new CoinBalance("TRX", 0), new("USDT", 0) }, (await new TronWallet().GetBalance(Fresh())).Data);
    }

    [Fact]
    public async Task Token_balance_is_read_from_the_contract()
    {
        Assert.Equal(new CoinBalance("USDC", 7.5), (await new TronWallet().GetTRC20Balance(TransactionType.USDC, Holder)).Data);
        Assert.Equal(new CoinBalance("BTC", 0), (await new TronWallet().GetTRC20Balance(TransactionType.BTC, Fresh())).Data);
    }

    [Fact]
    public async Task Account_creation_is_signed_and_broadcast_once()
    {
        var address = Fresh();

        var created = await new TronWallet().CreateAccount(Sender.PrivateKey, address);
        Assert.True(created.Sucsses, created.ErrorData.ErrorMsg);
        // The answer is the 64-character transaction id.
        Assert.Equal(64, created.Data.Length);

        var again = await new TronWallet().CreateAccount(Sender.PrivateKey, address);
        // Creating the same account again is rejected with error 101.
        Assert.Equal(101, again.ErrorData.ErrorCode);
        Assert.Contains("Account has existed", again.ErrorData.ErrorMsg);
    }

    [Fact]
    public async Task Fees_are_flat_for_the_service_and_priced_from_the_energy_estimate_for_tokens()
    {
        var transactions = new Transactions();
        // The flat service fee is 0 for TRX and 5 for USDT, at an amount of 10.
        Assert.Equal(0, transactions.GetServiceFee(TransactionType.TRX, 10).Data.Balance);
        Assert.Equal(5, transactions.GetServiceFee(TransactionType.USDT, 10).Data.Balance);

        // TRX costs no network fee. For USDT the fee is energy times price: 29650 × 210 =
        // 6,226,500 sun, which at a million sun per TRX is the 6.2265 TRX checked next.
        Assert.Equal(0, (await transactions.GetNetworkFee(TransactionType.TRX, 1, null, null)).Data.Balance);
        // The stand-in estimates 29650 energy to a new holder, at the 210 sun getEnergyFee of its data.
        Assert.Equal(new CoinBalance("TRX", 6.2265), (await transactions.GetNetworkFee(TransactionType.USDT, 1, Sender.Address, Fresh())).Data);
        // An amount of 0 to Holder answers error code 6 instead of a fee.
        Assert.Equal(6, (await transactions.GetNetworkFee(TransactionType.USDT, 0, Sender.Address, Holder)).ErrorData.ErrorCode);
    }

    [Fact]
    public async Task TRX_transfer_moves_the_balance_and_shows_in_the_history()
    {
        var to = Fresh();

        // The send must succeed and return the transaction id used below.
        var sent = await new Transactions().CreateAndBroadcast(new Transaction(TransactionType.TRX, to, 12.5, Sender.PrivateKey));
        Assert.True(sent.Sucsses, sent.ErrorData.ErrorMsg);

        // The fresh address holds exactly the 12.5 sent, and its single history record carries the
        // same id, sender, recipient, coin and value.
        Assert.Equal(new[] { new CoinBalance("TRX", 12.5) }, (await new TronWallet().GetBalance(to)).Data);
        var record = Assert.Single((await new Transactions().GetLastTRXTransactions(to)).Data);
        Assert.Equal((sent.Data, Sender.Address, to, "TRX", 12.5), (record.ID, record.FromAddress, record.ToAddress, record.Coin, record.Value));
    }

    [Fact]
    public async Task Token_transfer_moves_the_tokens_and_shows_in_both_histories()
    {
        var to = Fresh();

        var sent = await new Transactions().CreateAndBroadcast(new Transaction(TransactionType.USDT, to, 3.25, Sender.PrivateKey));
        Assert.True(sent.Sucsses, sent.ErrorData.ErrorMsg);

        // The 3.25 USDT shows on the recipient's contract balance, and one TRC20 record matches
        // the send.
        Assert.Equal(3.25, (await new TronWallet().GetTRC20Balance(TransactionType.USDT, to)).Data.Balance);
        var record = Assert.Single((await new Transactions().GetLastTRC20Transactions(to)).Data);
        Assert.Equal((sent.Data, Sender.Address, to, "USDT", 3.25), (record.ID, record.FromAddress, record.ToAddress, record.Coin, record.Value));
        // The sender's TRX history shows the energy burnt for the call as a fee; the recipient's does not.
        Assert.Empty((await new Transactions().GetLastTRXTransactions(to)).Data);
        // The fee entry shares the transfer's id and carries Fee in place of a recipient, at the
        // same 6.2265 TRX as the fee estimate.
        var fee = Assert.Single((await new Transactions().GetLastTRXTransactions(Sender.Address)).Data, t => t.ID == sent.Data);
        Assert.Equal(("Fee", 6.2265), (fee.ToAddress, fee.Value));
    }

    [Fact]
    public async Task Calls_without_an_api_key_or_with_a_malformed_address_are_refused()
    {
        // Blanking the static ApiKey makes both wallet and transaction calls fail with error 1;
        // finally restores it so later tests in the class still reach the host.
        ApiConnection.ApiKey = "";
        try
        {
            Assert.Equal(1, (await new TronWallet().GetBalance(Holder)).ErrorData.ErrorCode);
            Assert.Equal(1, (await new Transactions().GetLastTRC20Transactions(Holder)).ErrorData.ErrorCode);
        }
        finally
        {
            ApiConnection.ApiKey = "stand-in";
        }
        // Dropping the second character of Holder leaves a malformed address, answered with error
        // 5, and the recipient TX gets the same code.
        Assert.Equal(5, (await new TronWallet().GetBalance("T" + Holder[2..])).ErrorData.ErrorCode);
        Assert.Equal(5, (await new Transactions().CreateAndBroadcast(new Transaction(TransactionType.TRX, "TX", 1, Sender.PrivateKey))).ErrorData.ErrorCode);
    }
}
