/*
 * Runs the crypto side of the backend against exchange state that WriteState puts in a JSON file.
 * The EXCHANGE_STANDIN_STATE environment variable points to the file, and settings saved through
 * PUT /api/settings switch local crypto on. UseStandInExchanges must run before a test reads
 * positions, balances or prices, and HubTests calls it too. The file, the variable and the saved
 * settings are shared by every test in the "backend" collection, so each test here that rewrites
 * the state with other prices writes the default state back at its end. Every expected number is
 * derived from the prices and balances written by WriteState.
 */
using System.Collections.Concurrent;
using System.Net;
using Autofac;
using BusinessLogic;
using BusinessLogic.Repo;
using BusinessLogic.Repo.Domain;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using DallaVik;
using DallaVik.CryptoExchanges;
using NHibernate.Linq;
using Xunit;

namespace Tests;

/// <summary>
/// The crypto sources, positions managers, alerts and bots on an exchange stand-in state this
/// class writes.
/// </summary>
[Collection("backend")]
public class CryptoTests(BackendHost host)
{
    /// <summary>
    /// Wallet and KuCoinKey are both the owners of rows in the state file and the values saved as
    /// settings, which is how each exchange finds its own rows and skips those of other owners.
    /// </summary>
    private const string Wallet = "0xabc0000000000000000000000000000000000001";
    private const string KuCoinKey = "kc-key";
    /// <summary>
    /// Account ids that KuCoinService.UpdateBalances writes to, read back from DBAccountState in
    /// the KuCoin test.
    /// </summary>
    private const int RiskAccount = 901, StableAccount = 902;

    /// <summary>
    /// Static, so the temporary directory is created once per process and every WriteState call
    /// overwrites the same file.
    /// </summary>
    private static readonly string StatePath = Path.Combine(Directory.CreateTempSubdirectory("exchange-state").FullName, "state.json");

    /// <summary>
    /// Two daily candles with closes 97000 and 98000, repeated under each provider's own symbol
    /// spelling. In the $$ raw string, single braces stay JSON and {{ }} interpolates.
    /// </summary>
    private static string Candles(string symbol) => $$"""
        "{{symbol}}": [
          {"time": "2026-01-01T00:00:00Z", "open": 96000, "high": 97500, "low": 95500, "close": 97000, "volume": 1},
          {"time": "2026-01-02T00:00:00Z", "open": 97000, "high": 98500, "low": 96500, "close": 98000, "volume": 1}
        ]
        """;

    /// <summary>
    /// btcMark moves only the Hyperliquid BTC perp mark. kuCoinBtc sets KuCoin's BTC-USDT last
    /// price, with bid and ask 10 either side, so the default spread runs from 99990 to 100010. The
    /// 0xother balance must never count toward the wallet's totals.
    /// </summary>
    private static void WriteState(decimal btcMark = 100000, decimal kuCoinBtc = 100000) => File.WriteAllText(StatePath, $$"""
        {
          "tickMilliseconds": 50,
          "exchanges": {
            "hyperliquid": {
              "prices": {"BTC": {"last": 100000, "mark": {{btcMark}} }, "UBTC/USDC": {"last": 100000}, "HYPE/USDC": {"last": 40} },
              "candles": { {{Candles("UBTC/USDC")}} },
              "balances": [
                {"owner": "{{Wallet}}", "account": "spot", "asset": "USDC", "total": 1000},
                {"owner": "{{Wallet}}", "account": "spot", "asset": "UBTC", "total": 0.01},
                {"owner": "{{Wallet}}", "account": "spot", "asset": "HYPE", "total": 10},
                {"owner": "{{Wallet}}", "account": "perp", "asset": "USDC", "total": 2000},
                {"owner": "0xother", "account": "perp", "asset": "USDC", "total": 99999}
              ],
              "positions": [{"owner": "{{Wallet}}", "symbol": "BTC", "quantity": 0.1, "entryPrice": 95000, "leverage": 10, "crossMargin": true, "settle": "USDC"} ],
              "orders": [{"owner": "{{Wallet}}", "id": "1002", "market": "futures", "symbol": "BTC", "side": "Sell", "type": "Limit", "quantity": 0.05, "price": 110000} ]
            },
            "kucoin": {
              "prices": {"BTC-USDT": {"last": {{kuCoinBtc}}, "bid": {{kuCoinBtc - 10}}, "ask": {{kuCoinBtc + 10}} }, "XRP-USDT": {"last": 2}, "XBTUSDTM": {"last": 100000, "mark": 100000} },
              "candles": { {{Candles("BTC-USDT")}} },
              "balances": [
                {"owner": "{{KuCoinKey}}", "account": "trade", "asset": "BTC", "total": 0.5},
                {"owner": "{{KuCoinKey}}", "account": "trade", "asset": "USDT", "total": 1000},
                {"owner": "{{KuCoinKey}}", "account": "futures", "asset": "USDT", "total": 2000}
              ],
              "positions": [{"owner": "{{KuCoinKey}}", "symbol": "XBTUSDTM", "quantity": 2, "entryPrice": 100000, "leverage": 5, "crossMargin": true, "settle": "USDT"} ],
              "orders": [{"owner": "{{KuCoinKey}}", "id": "ks1", "market": "spot", "symbol": "BTC-USDT", "side": "Buy", "type": "Limit", "quantity": 0.1, "price": 90000} ]
            },
            "coinbase": {"prices": {"BTC-USD": {"last": 100030} }, "candles": { {{Candles("BTC-USD")}} } },
            "gateio": {"prices": {"BTC_USDT": {"last": 99980} }, "candles": { {{Candles("BTC_USDT")}} } }
          }
        }
        """);

    /// <summary>
    /// Forwards to the static overload, which other test classes call with their own host.
    /// </summary>
    private Task UseStandInExchanges() => UseStandInExchanges(host);

    /// <summary>The stand-in state above, and the settings that open the exchanges on it.</summary>
    internal static async Task UseStandInExchanges(BackendHost host)
    {
        // The file and the environment variable are in place before the settings save, which is
        // the step that enables local crypto.
        WriteState();
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_STATE", StatePath);
        var changes = new Dictionary<string, string>
        {
            ["EnabledLocalCrypto"] = "true", ["HyperliquidWalletAddress"] = Wallet,
            ["KuCoinAPIKey"] = KuCoinKey, ["KuCoinAPISecret"] = "secret", ["KuCoinPassPhrase"] = "pass",
            ["KuCoinRiskAccountId"] = RiskAccount.ToString(), ["KuCoinStableAccountId"] = StableAccount.ToString(),
            ["Telegram.BotToken"] = "123456:stand-in", ["Telegram.ChatId"] = "42"
        };
        // Changes go as a list of Key/Value pairs, and the save must answer 200.
        var response = await host.SendAsync(HttpMethod.Put, "/api/settings", new { Changes = changes.Select(c => new { c.Key, c.Value }) });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task Registry_lists_the_providers_and_the_primary_source_picks_the_crypto_service()
    {
        var names = await BackendHost.ReadAsync(await host.SendAsync(HttpMethod.Get, "/api/settings/cryptosources"));
        // Provider names come back in alphabetical order.
        Assert.Equal(new[] { "Coinbase", "Gateio", "Hyperliquid", "KuCoin" }, names.Select(n => (string)n));

        var registry = DallaVik.Program.Container.Resolve<ICryptoExchangeRegistry>();
        try
        {
            // The rows are the empty source (Hyperliquid), lower-case "gateio" (Gateio), and the
            // unknown source "Nowhere", for which KuCoin is expected.
            foreach (var (source, provider, service) in new[] { ("", "Hyperliquid", typeof(HyperliquidService)), ("gateio", "Gateio", typeof(GateioService)), ("Nowhere", "KuCoin", typeof(KuCoinService)) })
            {
                await host.SendAsync(HttpMethod.Put, "/api/settings", new { Changes = new[] { new { Key = "PrimaryCryptoSource", Value = source } } });
                Assert.Equal(provider, registry.Default.Name);
                // A fresh lifetime scope with MainServerModule is built on each pass, so
                // ICryptoService is resolved after that pass's setting change.
                using var scope = DallaVik.Program.Container.BeginLifetimeScope(b => b.RegisterModule<MainServerModule>());
                Assert.IsType(service, scope.Resolve<ICryptoService>());
            }
        }
        finally
        {
            // Restores the empty source even when an assertion fails, because the other crypto
            // tests expect Hyperliquid as the default.
            await host.SendAsync(HttpMethod.Put, "/api/settings", new { Changes = new[] { new { Key = "PrimaryCryptoSource", Value = "" } } });
        }
    }

    [Fact]
    public async Task Hyperliquid_feeds_the_crypto_manager_positions_and_balances_from_the_wallet()
    {
        await UseStandInExchanges();
        Assert.IsType<HyperliquidService>(DallaVik.Program.Container.Resolve<ICryptoService>());
        var crypto = DallaVik.Program.Container.ResolveNamed<ITerminalEvents>("crypto");

        var positions = crypto.GetAllPositions();
        var btc = Assert.Single(positions, p => p.Role == "RegularTrail");
        // Profit 500 = (mark 100000 − entry 95000) × 0.1 lots. CurrentPrice is the mark.
        Assert.Equal(("BTC", 0.1, 0L, 500.0, 95000.0, 100000.0, true, 10), (btc.Symbol, btc.Lots, btc.Type, btc.Profit, btc.Openprice, btc.CurrentPrice, btc.IsCrossMargin, btc.Leverage));
        // The open limit sell order 1002 shows up as a PendingLimit entry with its 0.05 quantity.
        var order = Assert.Single(positions, p => p.Role == "PendingLimit");
        Assert.Equal(0.05, order.Lots);

        // With the mark at 101000, profit is (101000 − 95000) × 0.1 = 600, read without any
        // re-initialisation. The next line restores the default mark.
        WriteState(btcMark: 101000);
        Assert.Equal(600.0, Assert.Single(crypto.GetAllPositions(), p => p.Role == "RegularTrail").Profit, 6);
        WriteState();

        // Spot 1000 USDC, 0.01 UBTC at 100000, 10 HYPE at 40, perp 2000 USDC plus 500 unrealized.
        var stat = await crypto.GetTodayStat();
        Assert.Equal(3500m, stat.BalanceStable);
        Assert.Equal(0.01m, stat.BalanceBitcoin);
        // 10 HYPE × 40 = 400 USDC, and 400 / 100000 = 0.004 BTC.
        Assert.Equal(0.004m, stat.BalanceAltcoins);
        // The total in BTC is 3500 / 100000 = 0.035, plus 0.01 UBTC, plus 0.004 of altcoins, which
        // gives 0.049.
        Assert.Equal(0.049m, stat.TodayBalanceReal);
        Assert.Equal(new[] { "BTC", "HYPE", "USDC", "USDC-perp" }, stat.Deals.Select(d => d.Symbol).Order());
    }

    [Fact]
    public async Task KuCoin_loads_positions_and_balances_and_writes_them_to_the_risk_and_stable_accounts()
    {
        await UseStandInExchanges();
        var kuCoin = DallaVik.Program.Container.Resolve<KuCoinService>();
        // Init must succeed with the KuCoin keys from the settings before any load call.
        Assert.True(kuCoin.Init());

        // Both loads fill this one dictionary, so futures and spot entries sit side by side.
        var positions = new ConcurrentDictionary<long, PositionInfo>();
        await kuCoin.LoadFuturesData(positions);
        await kuCoin.LoadSpotData(positions);
        var future = Assert.Single(positions.Values, p => p.Symbol == "XBTUSDTM");
        // Two XBTUSDTM contracts appear as one open position of Type 0.
        Assert.Equal((2.0, 0L, "RegularTrail"), (future.Lots, future.Type, future.Role));
        Assert.Equal("PendingLimit", Assert.Single(positions.Values, p => p.Symbol == "BTC-USDT").Role);

        // 0.5 BTC, 1000 USDT and 2000 USDT of futures equity with BTC at 100000.
        var stat = new TodayStat();
        await kuCoin.LoadBalances(stat);
        // 0.5 BTC plus (1000 + 2000) / 100000 = 0.03 gives 0.53.
        Assert.Equal(0.53m, stat.TodayBalanceReal);
        Assert.Equal(0m, stat.TodayGainReal);
        Assert.Equal(3000m, stat.BalanceStable);
        Assert.Equal(0.5m, stat.BalanceBitcoin);
        Assert.Equal(0m, stat.BalanceAltcoins);

        // UpdateBalances stores the BTC figure on the risk account and the stable figure on the
        // stable account, read back here by account id.
        await kuCoin.UpdateBalances(stat);
        var balances = ConnectionHelper.WithSession(session => session.Query<DBAccountState>()
            .Where(s => s.AccountId == RiskAccount || s.AccountId == StableAccount).ToDictionary(s => s.AccountId, s => s.Balance));
        Assert.Equal(0.5m, balances[RiskAccount]);
        Assert.Equal(3000m, balances[StableAccount]);
    }

    [Fact]
    public async Task Every_provider_answers_prices_candles_and_day_prices_from_its_own_market()
    {
        await UseStandInExchanges();
        var multi = DallaVik.Program.Container.Resolve<IMultiSourceCryptoService>();
        // EnabledProviderNames uses the same alphabetical order as the registry list.
        Assert.Equal(new[] { "Coinbase", "Gateio", "Hyperliquid", "KuCoin" }, multi.EnabledProviderNames);

        // A single base/quote request gets a price from each provider, and the distinct Coinbase
        // (100030) and Gateio (99980) values show that each one read its own market.
        var prices = await multi.GetTickerPricesAsync("BTC", "USDT");
        Assert.Equal(100030m, prices["Coinbase"]);
        Assert.Equal(99980m, prices["Gateio"]);
        Assert.Equal(100000m, prices["Hyperliquid"]);
        Assert.Equal(100000m, prices["KuCoin"]);

        // The symbol is given in the BTC-USDT spelling, yet every provider returns its own candle
        // list, whatever symbol spelling that list is stored under. The window covers both
        // candles.
        var klines = await multi.FetchHistoricalKlinesAsync("BTC-USDT", "1d", new DateTime(2026, 1, 1), new DateTime(2026, 1, 3));
        Assert.All(klines.Values, closes => Assert.Equal(new[] { 97000m, 98000m }, closes));

        // Unix seconds at the open time of the second candle.
        var day = new DateTimeOffset(2026, 1, 2, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
        var dayPrices = await multi.FetchHistoricalPricesAsync(["BTC-USDT"], day);
        Assert.All(dayPrices.Values, p => Assert.Equal(97000m, p["BTC-USDT"]));
    }

    [Fact]
    public async Task A_stored_alert_whose_price_is_in_the_spread_sends_one_telegram_message_and_unsubscribes()
    {
        await UseStandInExchanges();
        var alerts = DallaVik.Program.Container.Resolve<IAlertService>();
        // The 100000 alert lies inside KuCoin's default spread of 99990 to 100010. The 95000 alert
        // is below the market, and the 50000 alert is used to test retiring.
        var id = await alerts.AddAlert(new DataAlert { Name = "touch", Typ = AlertType.PriceLast, Symbol = "BTC-USDT", Price = 100000m });
        Assert.True(id > 0);
        var crossId = await alerts.AddAlert(new DataAlert { Name = "cross", Typ = AlertType.PriceLast, Symbol = "BTC-USDT", Price = 95000m });
        var retiredId = await alerts.AddAlert(new DataAlert { Name = "retire", Typ = AlertType.PriceLast, Symbol = "BTC-USDT", Price = 50000m });

        alerts.SubscribeDataAlerts(false);
        // Working alerts are keyed as symbol, underscore, alert id.
        Assert.Contains(alerts.GetWorkingAlerts(), a => a.Key == $"BTC-USDT_{id}");

        // An alert updated as retired stays retired and leaves the working alerts.
        var retired = DallaVik.Program.Container.Resolve<DataService>().GetDataAlerts(true).Single(a => a.Id == retiredId);
        // Retiring goes through UpdateAlert. The alert must leave the working set, and the stored
        // flag must survive a reload.
        retired.Retired = true;
        Assert.Equal("Success UpdateAlert", await alerts.UpdateAlert(retired));
        Assert.DoesNotContain(alerts.GetWorkingAlerts(), a => a.Key == $"BTC-USDT_{retiredId}");
        Assert.True(DallaVik.Program.Container.Resolve<DataService>().GetDataAlerts(true).Single(a => a.Id == retiredId).Retired);

        var text = $"BTC-USDT_{id} crossed";
        // Polls for up to 100 × 50 ms = 5 s until the alert drops out. The extra 200 ms then lets
        // the message send finish.
        for (var i = 0; i < 100 && alerts.GetWorkingAlerts().Any(a => a.Key == $"BTC-USDT_{id}"); i++)
            await Task.Delay(50);
        await Task.Delay(200);

        // Assert.Single means the alert fired exactly once, with the bot token and chat id saved
        // by UseStandInExchanges.
        var sent = Assert.Single(StandIns.Telegram.Sent, m => m.Text.Contains(text));
        Assert.Equal(("123456:stand-in", "42"), (sent.Token, sent.ChatId));
        Assert.DoesNotContain(alerts.GetWorkingAlerts(), a => a.Key == $"BTC-USDT_{id}");
        // A fired alert is stored as retired.
        Assert.True(DallaVik.Program.Container.Resolve<DataService>().GetDataAlerts(true).Single(a => a.Id == id).Retired);

        // A price that falls past the alert level between two ticks fires it too.
        WriteState(kuCoinBtc: 90000);
        for (var i = 0; i < 100 && alerts.GetWorkingAlerts().Any(a => a.Key == $"BTC-USDT_{crossId}"); i++)
            await Task.Delay(50);
        Assert.Single(StandIns.Telegram.Sent, m => m.Text.Contains($"BTC-USDT_{crossId} crossed"));
        WriteState();
    }

    [Fact]
    public void Bots_are_listed_added_once_per_adviser_and_updated()
    {
        ConnectionHelper.WithSession(session =>
        {
            // The adviser references the symbol, so the symbol is saved first in the same
            // transaction. The lambda returns 0 only because WithSession takes a value-returning
            // function.
            using var tx = session.BeginTransaction();
            var symbol = new DBSymbol { Name = "BTCUSDT" };
            session.Save(symbol);
            session.Save(new DBAdviser { Id = 7001, Symbol = symbol });
            tx.Commit();
            return 0;
        });
        var bots = DallaVik.Program.Container.Resolve<IBotService>();

        // The second call for adviser 7001 still leaves one bot, and its timeframe is D1, so the
        // later call wins. Adviser 9999 does not exist, so no bot is added for it.
        bots.AddBot(7001, "BTCUSDT", "H1");
        bots.AddBot(7001, "BTCUSDT", "D1");
        bots.AddBot(9999, "NONE", "H1");
        var bot = Assert.Single(bots.GetBots(false));
        // A new bot gets Risk2 and LotsByRisk by default.
        Assert.Equal(("D1", "BTCUSDT", EnumRisk.Risk2, true), (bot.Timeframe, bot.Symbol.Name, bot.RiskBuy, bot.LotsByRisk));

        // A retired bot drops out of GetBots(false) but is still listed by GetBots(true), with its
        // RiskBuy change kept.
        bot.RiskBuy = EnumRisk.Risk3;
        bot.Retired = true;
        bots.UpdateBot(bot);
        Assert.Empty(bots.GetBots(false));
        Assert.Equal(EnumRisk.Risk3, Assert.Single(bots.GetBots(true)).RiskBuy);

        // Neither operation is supported, and both throw NotSupportedException.
        Assert.Throws<NotSupportedException>(() => bots.RestartBot(bot));
        Assert.Throws<NotSupportedException>(() => bots.GenerateAllBotsSetupScript());
    }
}
