/*
 * Connects to the KuCoin exchange through the Kucoin.Net REST client and turns its data into the
 * application's own objects. Futures positions, futures orders and spot orders go into a shared
 * PositionInfo dictionary. Spot, funding and futures balances are valued in BTC and USD and
 * written into a TodayStat. Init must create the client first; until then every public call
 * returns early or reports offline. Every exchange call sets or clears the shared _hitTheApiLimit
 * flag that IsOnlineActive reports. Last prices are kept for TickerCacheDurationSeconds in a
 * per-symbol cache, so repeated valuations within that window reuse one request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Autofac;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.SharedApis;
using DallaVik.CryptoExchanges;
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using AccountType = Kucoin.Net.Enums.AccountType;
using Kucoin.Net.Objects.Options;
using Kucoin.Net.Objects.Models.Futures;
using Kucoin.Net.Objects.Models.Spot;
using BusinessLogic;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DallaVik
{
    public partial class KuCoinService : ICryptoService, IMarketDataProvider
    {
        /// <summary>
        /// Holds one cached ticker: the last price, the exchange's 24h change in percent (null when
        /// the exchange gave none), and the UTC time it was stored.
        /// </summary>
        private class CachedTicker
        {
            public decimal Price;
            public decimal? ChangePercentage;
            public DateTime CachedAt;

            /// <summary>
            /// The comparison is strictly greater than the duration. With a 30-second duration, an
            /// entry cached 30.5 s ago is expired, while one cached exactly 30 s ago is still
            /// served.
            /// </summary>
            public bool IsExpired(int cacheDurationSeconds)
            {
                return DateTime.UtcNow.Subtract(CachedAt).TotalSeconds > cacheDurationSeconds;
            }
        }

        /// <summary>
        /// Used only by the spot-balance loop in LoadBalances. Spot assets with a total of 0.001 or
        /// less are neither valued nor listed as deals. Funding balances skip only totals of zero
        /// or below.
        /// </summary>
        private const decimal MinBalanceThreshold = 0.001m;

        public string Name => "KuCoin";

        /// <summary>
        /// Serialises client creation in Init so that concurrent first calls build only one client.
        /// </summary>
        private readonly Lock _initLock = new();
        /// <summary>
        /// Records which TodayStat instances a LoadBalances call filled completely; UpdateBalances
        /// refuses any stat not found here. The table holds its keys weakly, so marking a stat does
        /// not keep it alive.
        /// </summary>
        private readonly ConditionalWeakTable<TodayStat, object> _loadedStats = new();
        /// <summary>
        /// Shared value stored for every marked stat; only the presence of the key is ever checked.
        /// </summary>
        private static readonly object LoadedMarker = new();
        private KucoinRestClient _kucoinClient;
        /// <summary>
        /// Set by LoadAccounts to the first account whose description contains "KuCoin". While it
        /// is null, positions and deals are added without an account id or name.
        /// </summary>
        private Account _kucoinAccount;
        /// <summary>
        /// The comparer is case-insensitive, so "usdt" and "USDT" are both treated as stablecoins.
        /// Stablecoins are valued at face value in USD and grouped in the stable category.
        /// </summary>
        private readonly HashSet<string> _stableCoins = new(StringComparer.OrdinalIgnoreCase) { "USDT", "USDC", "DAI", "BUSD", "TUSD", "USDD", "FDUSD" };
        /// <summary>
        /// Keyed only by the KuCoin symbol string such as "BTC-USDT". Entries are overwritten on
        /// refresh and never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, CachedTicker> _tickerCache = new ConcurrentDictionary<string, CachedTicker>();
        private readonly IAlertService _alertService;
        private readonly IWebLog _log;
        private readonly IMainService _xtrade;
        /// <summary>
        /// Set to true whenever an exchange request fails or throws, and cleared by the next
        /// successful one. Init also clears it, and IsOnlineActive reports its inverse.
        /// </summary>
        private bool _hitTheApiLimit;
        /// <summary>
        /// Counter for the tickets of balance deals. It starts at FuturesTicketIdStart and only
        /// moves up through GetNextTicketId.
        /// </summary>
        private long _nextTicketId;

        /// <summary>
        /// Futures account overviews are requested in this order by LoadBalances. A failure for any
        /// one coin abandons the whole balance load.
        /// </summary>
        private static readonly string[] FuturesAccountCoins = ["USDT", "BTC", "XRP"];

        /// <summary>
        /// All three dependencies are required and throw ArgumentNullException when null. The
        /// ticket counter is seeded here, so tickets keep rising for the life of the instance.
        /// </summary>
        public KuCoinService(IAlertService alertService, IWebLog webLog, IMainService mainService)
        {
            _alertService = alertService ?? throw new ArgumentNullException(nameof(alertService));
            _log = webLog ?? throw new ArgumentNullException(nameof(webLog));
            _xtrade = mainService ?? throw new ArgumentNullException(nameof(mainService));
            _hitTheApiLimit = false;
            _nextTicketId = FuturesTicketIdStart;
        }

        /// <summary>
        /// Returns whether a client exists. When local crypto is disabled, it creates nothing and
        /// reports only an already existing client. The outer check skips the lock once a client
        /// exists. The inner check stops a second thread that waited on the lock from building
        /// another client. Every call clears the API-limit flag, even when nothing new is created.
        /// </summary>
        public bool Init()
        {
            _hitTheApiLimit = false;
            var config = XTradeConfig.Self();
            if (!config.EnabledLocalCrypto || _kucoinClient != null)
                return _kucoinClient != null;
            lock (_initLock)
            {
                if (_kucoinClient == null)
                {
                    // API key, secret and passphrase come from XTradeConfig. They are not checked
                    // here; bad values show up only as failed responses in later calls.
                    var opt = new KucoinRestOptions
                    {
                        ApiCredentials = new Kucoin.Net.KucoinCredentials(
                            config.KuCoinAPIKey,
                            config.KuCoinAPISecret,
                            config.KuCoinPassPhrase)
                    };

                    // The client gets its own new HttpClient and a null logger factory, so the
                    // library itself writes no logs through this service.
                    var client = new KucoinRestClient(
                        new HttpClient(),
                        (ILoggerFactory)null,
                        Options.Create(opt));

                    // The account lookup runs before _kucoinClient is assigned. A thread that
                    // finds the client set after taking the lock can therefore rely on the lookup
                    // having already run.
                    LoadAccounts();

                    _kucoinClient = client;
                }
            }
            return _kucoinClient != null;
        }
        /// <summary>
        /// Reports online only when Init has created a client and the last exchange call did not
        /// fail.
        /// </summary>
        public bool IsOnlineActive()
        {
            if (_kucoinClient == null)
                return false;
            return !_hitTheApiLimit;
        }

        /// <summary>
        /// Uses the authenticated account list as a health probe. Success clears the API-limit
        /// flag; a failure or exception sets it.
        /// </summary>
        public async Task<(string status, string message)> CheckHealthAsync()
        {
            // Test KuCoin Spot API with a lightweight authenticated call
            if (_kucoinClient == null)
            {
                return ("offline", "KuCoin client not initialized");
            }
            
            try
            {
                var response = await _kucoinClient.SpotApi.Account.GetAccountsAsync();
                if (response.Success)
                {
                    _hitTheApiLimit = false;
                    return ("online", string.Empty);
                }
                
                _hitTheApiLimit = true;
                var error = response.Error?.Message ?? "Unknown error";
                // A case-insensitive match on "IP" anywhere in the error text marks the failure as
                // an IP restriction. Any other error is returned unchanged.
                if (error.Contains("IP", StringComparison.OrdinalIgnoreCase))
                {
                    return ("offline", $"IP restricted: {error}");
                }
                return ("offline", error);
            }
            catch (Exception ex)
            {
                _hitTheApiLimit = true;
                // Prefers the inner exception's message, since wrapped HTTP failures usually carry
                // the useful text there.
                var error = ex.InnerException?.Message ?? ex.Message;
                return ("offline", error);
            }
        }

        /// <summary>
        /// Scans the stored accounts in order and keeps the first whose Description contains
        /// "KuCoin". The match is ordinal and case-sensitive. When nothing matches, _kucoinAccount
        /// keeps its previous value.
        /// </summary>
        private void LoadAccounts()
        {
            var accounts = _xtrade.GetObjects(EntitiesEnum.Account).Cast<Account>();
            foreach (var account in accounts)
            {
                if (account != null && account.Description.Contains("KuCoin"))
                {
                    _kucoinAccount = account;
                    break;
                }
            }
        }

        /// <summary>
        /// Interlocked.Increment returns the incremented value, so the first ticket issued is
        /// FuturesTicketIdStart + 1. Concurrent callers never get the same ticket.
        /// </summary>
        private long GetNextTicketId() => Interlocked.Increment(ref _nextTicketId);

        /// <summary>
        /// A fresh cache entry is returned without any request. Otherwise the spot ticker is
        /// fetched, and only a response that has a last price replaces the cache entry. On failure
        /// it logs at debug level and returns null. An expired entry stays in the cache, so every
        /// later call for that symbol asks the exchange again until one call succeeds.
        /// </summary>
        private async Task<CachedTicker> GetTickerWithCacheAsync(string symbolName, TradingMode tradingMode, string baseCurrency, string quoteCurrency)
        {
            if (_tickerCache.TryGetValue(symbolName, out var cachedTicker))
            {
                if (!cachedTicker.IsExpired(TickerCacheDurationSeconds))
                {
                    return cachedTicker;
                }
            }

            // SymbolName is set to the exact KuCoin symbol. The lookup key and the requested
            // market are therefore both symbolName, whatever the base and quote arguments say.
            var request = new GetTickerRequest(new SharedSymbol(tradingMode, baseCurrency, quoteCurrency) { SymbolName = symbolName });
            var response = await _kucoinClient.SpotApi.SharedClient.GetSpotTickerAsync(request);
            
            if (response.Success && response.Data.LastPrice.HasValue)
            {
                var newTicker = new CachedTicker
                {
                    Price = response.Data.LastPrice.Value,
                    ChangePercentage = response.Data.ChangePercentage,
                    CachedAt = DateTime.UtcNow
                };
                _tickerCache[symbolName] = newTicker;
                return newTicker;
            }
            
            _log?.Debug($"Ticker {symbolName} unavailable: {response?.Error?.Message}");
            return null;
        }

        /// <summary>
        /// Stamps the position with the account id and description when an account is known. TryAdd
        /// returns false and keeps the existing entry when the dictionary already holds that ticket
        /// number.
        /// </summary>
        private bool AssignAccountAndAdd(Account acc, ConcurrentDictionary<long, PositionInfo> positions, PositionInfo pos)
        {
            if (acc != null)
            {
                pos.Account = acc.Id;
                pos.AccountName = acc.Description;
            }
            return positions.TryAdd(pos.Ticket, pos);
        }

        /// <summary>Fetch futures positions and orders from KuCoin and load them into the shared positions dictionary.</summary>
        public async Task LoadFuturesData(ConcurrentDictionary<long, PositionInfo> positions)
        {
            if (_kucoinClient == null) return;
            var tickets = new TicketSequence(FuturesTicketIdStart);

            try
            {
                // --- Futures Positions ---
                var positionsResponse = await _kucoinClient.FuturesApi.Account.GetPositionsAsync();
                if (positionsResponse.Success)
                {
                    foreach (var p in positionsResponse.Data)
                    {
                        var pos = new PositionInfo();
                        // Lots is always the absolute size, while Value below keeps the sign. A
                        // short of -3 contracts gets Lots 3 and Value -3.
                        pos.Lots = Math.Abs(Convert.ToDouble(p.CurrentQuantity));
                        pos.Symbol = p.Symbol;
                        // Buy for long, Sell for short. A zero quantity counts as short.
                        pos.Type = p.CurrentQuantity > 0 ? (long)OrderTypeEnum.Buy : (long)OrderTypeEnum.Sell;
                        pos.Ticket = tickets.Next();
                        pos.Profit = Convert.ToDouble(p.UnrealizedPnl);
                        pos.Openprice = Convert.ToDouble(p.AverageEntryPrice);
                        pos.CurrentPrice = Convert.ToDouble(p.MarkPrice);
                        pos.Role = "RegularTrail";
                        pos.Value = Convert.ToDouble(p.CurrentQuantity);
                        pos.IsCrossMargin = p.CrossMode;
                        // The cast drops the fraction, so a real leverage of 4.8 becomes 4.
                        pos.Leverage = (int)p.RealLeverage;
                        AssignAccountAndAdd(_kucoinAccount, positions, pos);
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error(positionsResponse?.Error?.Message);
                }

                // --- Futures Open Orders ---
                var activeOrdersResponse = await _kucoinClient.FuturesApi.Trading.GetOrdersAsync(status: OrderStatus.Active);
                if (activeOrdersResponse.Success)
                {
                    foreach (var p in activeOrdersResponse.Data.Items)
                    {
                        var pos = new PositionInfo();
                        pos.Lots = Convert.ToDouble(p.Quantity);
                        pos.Symbol = p.Symbol;
                        // The numeric value of the library's OrderSide is stored directly as the
                        // position type.
                        pos.Type = (int)p.Side;
                        pos.Ticket = tickets.Next();
                        pos.Role = KuCoinFuturesOrder2String(p);
                        pos.Openprice = Convert.ToDouble(p.Price);
                        // The exchange order id is kept in Comment. CloseLimitOrderAsync cancels
                        // futures orders by this id.
                        pos.Comment = p.Id;

                        if (_alertService != null)
                            await _alertService.SubscribeAlert(new KuCoinAlert(AlertType.KFutures, pos.Symbol, p.Price ?? 0, (short)p.Side, _alertService, p.Id), false);

                        AssignAccountAndAdd(_kucoinAccount, positions, pos);
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error(activeOrdersResponse?.Error?.Message);
                }

                // --- Futures Stop Orders ---
                var stopOrdersResponse = await _kucoinClient.FuturesApi.Trading.GetUntriggeredStopOrdersAsync();
                if (stopOrdersResponse.Success)
                {
                    foreach (var p in stopOrdersResponse.Data.Items)
                    {
                        // Only stop orders flagged as close orders are listed; other untriggered
                        // stops are skipped.
                        if (!p.CloseOrder) continue;
                        var pos = new PositionInfo();
                        pos.Lots = Convert.ToDouble(p.Quantity);
                        pos.Symbol = p.Symbol;
                        pos.Type = (int)p.Side;
                        pos.Ticket = tickets.Next();
                        pos.Role = KuCoinFuturesOrder2String(p);
                        // For stop orders the trigger price is shown as the open price.
                        pos.Openprice = Convert.ToDouble(p.StopPrice);
                        AssignAccountAndAdd(_kucoinAccount, positions, pos);
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error(stopOrdersResponse?.Error?.Message);
                }
            }
            catch (Exception ex)
            {
                _log?.Error("LoadFuturesData: " + ex);
            }
        }

        /// <summary>
        /// Loads active spot orders into the shared dictionary with tickets from a new
        /// TicketSequence starting at SpotTicketIdStart. A failed response sets the API-limit flag
        /// and logs; an exception is logged and swallowed.
        /// </summary>
        public async Task LoadSpotData(ConcurrentDictionary<long, PositionInfo> positions)
        {
            if (_kucoinClient == null) return;
            var tickets = new TicketSequence(SpotTicketIdStart);

            try
            {
                // --- Spot Open Orders ---
                var ordersResponse = await _kucoinClient.SpotApi.Trading.GetOrdersAsync(status: OrderStatus.Active);
                if (ordersResponse.Success)
                {
                    foreach (var p in ordersResponse.Data.Items)
                    {
                        var pos = new PositionInfo();
                        pos.Lots = Convert.ToDouble(p.Quantity);
                        pos.Symbol = p.Symbol;
                        pos.Type = (int)p.Side;
                        pos.Ticket = tickets.Next();
                        pos.Role = KuCoinSpotOrder2String(p);
                        pos.Openprice = Convert.ToDouble(p.Price);
                        // Profit holds the order's notional value in the quote currency. For
                        // example, 2 units at 150 gives 300. It stays unset when the order has no
                        // price or no quantity.
                        if (p.Price != null && p.Quantity > 0)
                            pos.Profit = Convert.ToDouble(p.Quantity * p.Price.Value);

                        if (_alertService != null)
                            await _alertService.SubscribeAlert(new KuCoinAlert(AlertType.KSpot, p.Symbol, p.Price ?? 0, (short)p.Side, _alertService, p.Id), false);

                        AssignAccountAndAdd(_kucoinAccount, positions, pos);
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error(ordersResponse?.Error?.Message);
                }
            }
            catch (Exception ex)
            {
                _log?.Error("LoadSpotData: " + ex);
            }
        }

        /// <summary>
        /// Builds the new deal list and totals in the local staged stat and locals. Only after
        /// spot, funding and all futures sections succeed are they copied into todayStat and the
        /// stat marked as loaded. Any failure or exception returns early, which leaves todayStat
        /// with its previous values and unmarked. The USD totals feed three categories:
        /// stablecoins, bitcoin and other coins.
        /// </summary>
        public async Task LoadBalances(TodayStat todayStat)
        {
            if (_kucoinClient == null) return;

            // Always true, so every valued balance is also recorded as a deal.
            const bool addPos = true;
            // This running total is kept in BTC: BTC balances add directly,
            // other coins add via their BTC-quoted price, and USDT amounts are divided by the BTC
            // price. Example: 0.5 BTC plus 1000 USDT at 50000 gives 0.5 + 0.02 = 0.52.
            decimal totalValueInBtc = 0;
            decimal totalValueInBtc24H = 0;
            const string baseCurrency = "BTC";
            decimal stableCoinsValueUSD = 0;
            decimal bitcoinValueUSD = 0;
            decimal altcoinsValueUSD = 0;
            var staged = new TodayStat();
            decimal btcTodayPrice;

            try
            {
                // Every later conversion between BTC and USD needs this price, so without a
                // positive BTC-USDT price nothing is loaded at all.
                var btcUsdtTicker = await GetTickerWithCacheAsync("BTC-USDT", TradingMode.Spot, "USDT", "BTC");
                if (btcUsdtTicker == null || btcUsdtTicker.Price <= 0)
                {
                    _hitTheApiLimit = true;
                    _log.Error("LoadBalances: BTC-USDT price unavailable; keeping previous balances");
                    return;
                }
                btcTodayPrice = btcUsdtTicker.Price;

                // --- Main account balances ---
                var spotBalancesResponse = await _kucoinClient.SpotApi.SharedClient.GetBalancesAsync(new GetBalancesRequest { AccountType = SharedAccountType.Spot });
                if (spotBalancesResponse.Success)
                {
                    foreach (var balance in spotBalancesResponse.Data)
                    {
                        if (!(balance.Total > MinBalanceThreshold))
                            continue;

                        decimal assetValueInUSD = 0;
                        // For a non-BTC asset the first attempt is its BTC pair, for example
                        // "ETH-BTC", whose price is already in BTC.
                        var symbolName = $"{balance.Asset}-{baseCurrency}";

                        if (balance.Asset.Equals(baseCurrency))
                        {
                            totalValueInBtc += balance.Total;
                            totalValueInBtc24H += balance.Total;

                            // BTC counts the same in the current and 24h totals, so BTC holdings
                            // add nothing to the day's gain.
                            assetValueInUSD = balance.Total * btcTodayPrice;
                        }
                        else
                        {
                            var ticker = await GetTickerWithCacheAsync(symbolName, TradingMode.Spot, baseCurrency, balance.Asset);
                            if (ticker != null)
                            {
                                totalValueInBtc += ticker.Price * balance.Total;
                                if (ticker.ChangePercentage.HasValue)
                                {
                                    // Recovers the price of 24 hours ago from the percentage
                                    // change. A price of 0.05 BTC with a +25 change gives 0.05 /
                                    // 1.25 = 0.04.
                                    var yesterdayPrice = ticker.Price / (1 + ticker.ChangePercentage.Value / 100);
                                    totalValueInBtc24H += yesterdayPrice * balance.Total;
                                }
                                else
                                {
                                    totalValueInBtc24H += ticker.Price * balance.Total;
                                }

                                // Converts the BTC value to USD: 2 ETH at 0.05 BTC with BTC at
                                // 50000 gives 5000.
                                assetValueInUSD = ticker.Price * balance.Total * btcTodayPrice;
                            }
                            else
                            {
                                // With baseCurrency fixed to "BTC", this branch runs whenever the
                                // asset has no BTC-pair ticker.
                                if (!baseCurrency.Equals("USDT"))
                                {
                                    if (balance.Asset.Equals("USDT") && btcTodayPrice > 0)
                                    {
                                        // USDT has no BTC pair here, so its amount is divided by
                                        // the BTC price. It counts equally in both totals and at
                                        // face value in USD.
                                        totalValueInBtc += balance.Total / btcTodayPrice;
                                        totalValueInBtc24H += balance.Total / btcTodayPrice;
                                        assetValueInUSD = balance.Total;
                                    }
                                    else
                                    {
                                        // Falls back to the asset's USDT pair. For 10 SOL at 150
                                        // USDT with BTC at 50000, this adds 0.03 BTC and 1500 USD.
                                        // When this ticker is missing too, the asset adds nothing
                                        // to any total but is still listed with a value of 0.
                                        symbolName = $"{balance.Asset}-USDT";
                                        var usdtTicker = await GetTickerWithCacheAsync(symbolName, TradingMode.Spot, "USDT", balance.Asset);
                                        if (usdtTicker != null && btcTodayPrice > 0)
                                        {
                                            totalValueInBtc += usdtTicker.Price * balance.Total / btcTodayPrice;
                                            if (usdtTicker.ChangePercentage.HasValue)
                                            {
                                                var yesterdayPrice = usdtTicker.Price / (1 + usdtTicker.ChangePercentage.Value / 100);
                                                totalValueInBtc24H += yesterdayPrice * balance.Total / btcTodayPrice;
                                            }
                                            else
                                            {
                                                totalValueInBtc24H += usdtTicker.Price * balance.Total / btcTodayPrice;
                                            }
                                            assetValueInUSD = usdtTicker.Price * balance.Total;
                                        }
                                    }
                                }
                            }
                        }

                        // Each asset's USD value goes to exactly one category: stablecoin, BTC, or
                        // everything else.
                        if (_stableCoins.Contains(balance.Asset))
                            stableCoinsValueUSD += assetValueInUSD;
                        else if (balance.Asset.Equals("BTC"))
                            bitcoinValueUSD += assetValueInUSD;
                        else
                            altcoinsValueUSD += assetValueInUSD;

                        if (addPos)
                        {
                            // One deal per asset. The ticket comes from the instance-wide counter,
                            // not from the per-load TicketSequence.
                            var pp = new DealInfo();
                            pp.Lots = Convert.ToDouble(balance.Total);
                            pp.Symbol = balance.Asset;
                            pp.Type = 1;
                            pp.Ticket = GetNextTicketId();
                            pp.Profit = Convert.ToDouble(assetValueInUSD);
                            AddDeal(staged, _kucoinAccount, pp);
                        }
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error($"LoadBalances: spot balances failed; keeping previous balances: {spotBalancesResponse?.Error?.Message}");
                    return;
                }

                // --- Funding accounts ---
                var fundingAccountsResponse = await _kucoinClient.SpotApi.Account.GetAccountsAsync();
                if (fundingAccountsResponse.Success)
                {
                    // Only accounts of type Main are counted here. These are the funding balances,
                    // listed apart from the spot balances above.
                    foreach (var acc in fundingAccountsResponse.Data.Where(acc => acc.Type == AccountType.Main))
                    {
                        // Zero and negative totals are skipped; the 0.001 spot threshold does not
                        // apply here.
                        if (acc.Total <= 0)
                            continue;

                        decimal assetValueInUSD = 0;

                        if (_stableCoins.Contains(acc.Asset))
                        {
                            // Stablecoins at face value. These funding balances are added to the
                            // categories only, not to totalValueInBtc or the 24h total.
                            assetValueInUSD = acc.Total;
                            stableCoinsValueUSD += assetValueInUSD;
                        }
                        else if (acc.Asset.Equals("BTC"))
                        {
                            if (btcTodayPrice > 0)
                            {
                                // Funding BTC counts in the bitcoin category in USD only; it does
                                // not add to the BTC totals.
                                assetValueInUSD = acc.Total * btcTodayPrice;
                                bitcoinValueUSD += assetValueInUSD;
                            }
                        }
                        else
                        {
                            var symbolName = $"{acc.Asset}-USDT";
                            var usdtTicker = await GetTickerWithCacheAsync(symbolName, TradingMode.Spot, "USDT", acc.Asset);
                            if (usdtTicker != null)
                            {
                                // Other funding coins are priced through their USDT pair. Without
                                // a ticker they stay at value 0 and are not added to any category.
                                assetValueInUSD = acc.Total * usdtTicker.Price;
                                altcoinsValueUSD += assetValueInUSD;
                            }
                        }

                        if (addPos)
                        {
                            var pp = new DealInfo();
                            pp.Lots = Convert.ToDouble(acc.Total);
                            // The "-funding" suffix keeps these symbols different from the spot
                            // ones, so AddDeal's duplicate check does not drop a coin held in both
                            // places.
                            pp.Symbol = $"{acc.Asset}-funding";
                            pp.Type = 1;
                            pp.Ticket = GetNextTicketId();
                            pp.Profit = Convert.ToDouble(assetValueInUSD);
                            AddDeal(staged, _kucoinAccount, pp);
                        }
                    }
                    _hitTheApiLimit = false;
                }
                else
                {
                    _hitTheApiLimit = true;
                    _log.Error($"LoadBalances: funding accounts failed; keeping previous balances: {fundingAccountsResponse?.Error?.Message}");
                    return;
                }

                // --- Futures accounts ---
                foreach (var coin in FuturesAccountCoins)
                {
                    var (ok, newEquity, newEquity24H, newStable, newBitcoin, newAltcoins) =
                        await AddFuturesAccountWithCategoriesAsync(coin, baseCurrency, btcTodayPrice,
                            totalValueInBtc, totalValueInBtc24H, stableCoinsValueUSD, bitcoinValueUSD, altcoinsValueUSD,
                            addPos, staged);
                    if (!ok)
                    {
                        _log.Error($"LoadBalances: {coin} futures account failed; keeping previous balances");
                        return;
                    }
                    totalValueInBtc = newEquity;
                    totalValueInBtc24H = newEquity24H;
                    stableCoinsValueUSD = newStable;
                    bitcoinValueUSD = newBitcoin;
                    altcoinsValueUSD = newAltcoins;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"LoadBalances failed; keeping previous balances: {ex}");
                return;
            }

            todayStat.Deals = staged.Deals;
            // The day's gain in BTC is the current value minus the value rebuilt from 24h-ago
            // prices. Futures equity adds the same amount to both totals, so it does not change
            // the gain.
            todayStat.TodayGainReal = totalValueInBtc - totalValueInBtc24H;
            todayStat.TodayBalanceReal = totalValueInBtc;

            // Shares are taken of the USD sum of the three categories. With 1000 stable, 25000 BTC
            // and 24000 other, the sum is 50000, giving 2%, 50% and 48%. All three shares are 0
            // when the sum is 0.
            var total = stableCoinsValueUSD + bitcoinValueUSD + altcoinsValueUSD;
            todayStat.BalanceStable = stableCoinsValueUSD;
            todayStat.BalanceStablePercent = total > 0 ? stableCoinsValueUSD / total * 100m : 0m;
            // Bitcoin and altcoin balances are stored in BTC by dividing by the BTC price: 25000
            // USD at 50000 becomes 0.5. The stablecoin balance stays in USD.
            todayStat.BalanceBitcoin = btcTodayPrice > 0 ? bitcoinValueUSD / btcTodayPrice : 0m;
            todayStat.BalanceBitcoinPercent = total > 0 ? bitcoinValueUSD / total * 100m : 0m;
            todayStat.BalanceAltcoins = btcTodayPrice > 0 ? altcoinsValueUSD / btcTodayPrice : 0m;
            todayStat.BalanceAltcoinsPercent = total > 0 ? altcoinsValueUSD / total * 100m : 0m;
            // Marks this stat as fully loaded, which is what lets UpdateBalances push it on.
            _loadedStats.AddOrUpdate(todayStat, LoadedMarker);
        }

        /// <summary>
        /// Pushes a stat only after a complete LoadBalances has marked it. The "crypto" terminal
        /// events are resolved from the global container. The risk account gets the bitcoin plus
        /// altcoin balance in BTC, and the stable account gets the USD stable balance. Each update
        /// passes the same figure for both amounts.
        /// </summary>
        public async Task UpdateBalances(TodayStat todayStat)
        {
            if (todayStat == null || !_loadedStats.TryGetValue(todayStat, out _))
            {
                _log.Info("UpdateBalances skipped: balances were not loaded completely");
                return;
            }

            var te = BusinessLogic.BusinessObjects.MainService.thisGlobal.Container.ResolveNamed<ITerminalEvents>("crypto");
            var conf = XTradeConfig.Self();
            if (te != null && conf != null)
            {
                await te.UpdateBalance(conf.KuCoinRiskAccountId, todayStat.BalanceBitcoin + todayStat.BalanceAltcoins, todayStat.BalanceBitcoin + todayStat.BalanceAltcoins);
                // Math.Round on a decimal with no mode uses banker's rounding to two places, so
                // 10.125 becomes 10.12 and 10.135 becomes 10.14.
                await te.UpdateBalance(conf.KuCoinStableAccountId, Math.Round(todayStat.BalanceStable, 2), Math.Round(todayStat.BalanceStable, 2));
            }
        }

        /// <summary>
        /// Takes the running totals as arguments and returns them updated, together with a success
        /// flag. A failed overview returns the inputs unchanged with false. For a coin other than
        /// the base, a stablecoin's equity counts as USD, and any other coin is priced through its
        /// USDT pair. Base-coin equity is added to the BTC totals as is. The same amount goes into
        /// the current and 24h totals each time.
        /// </summary>
        private async Task<(bool Success, decimal NewEquity, decimal NewEquity24H, decimal NewStable, decimal NewBitcoin, decimal NewAltcoins)>
            AddFuturesAccountWithCategoriesAsync(string accountCoin, string baseCurrency, decimal btcTodayPrice,
                decimal totalValueInBtc, decimal totalValueInBtc24H,
                decimal stableCoinsValueUSD, decimal bitcoinValueUSD, decimal altcoinsValueUSD,
                bool addPos, TodayStat todayStat)
        {
            var accountOverviewResponse = await _kucoinClient.FuturesApi.Account.GetAccountOverviewAsync(accountCoin);
            if (accountOverviewResponse.Success)
            {
                var accountOverview = accountOverviewResponse.Data;
                decimal futuresValueUSD = 0;

                if (!accountCoin.Equals(baseCurrency) && btcTodayPrice > 0)
                {
                    if (!_stableCoins.Contains(accountOverview.Asset))
                    {
                        var symbolName = $"{accountCoin}-USDT";
                        var ticker = await GetTickerWithCacheAsync(symbolName, TradingMode.Spot, "USDT", accountCoin);
                        decimal assetPrice = 0;

                        // When the coin has no USDT ticker, its equity is not valued: the totals
                        // stay unchanged and the deal is recorded with a value of 0.
                        if (ticker != null && ticker.Price > 0)
                        {
                            assetPrice = ticker.Price;
                            totalValueInBtc += assetPrice * accountOverview.AccountEquity / btcTodayPrice;
                            totalValueInBtc24H += assetPrice * accountOverview.AccountEquity / btcTodayPrice;

                            futuresValueUSD += assetPrice * accountOverview.AccountEquity;
                        }
                    }
                    else
                    {
                        // Stablecoin equity is treated as USD, so 1000 USDT at a BTC price of
                        // 50000 adds 0.02 BTC to each total.
                        totalValueInBtc += accountOverview.AccountEquity / btcTodayPrice;
                        totalValueInBtc24H += accountOverview.AccountEquity / btcTodayPrice;
                        futuresValueUSD += accountOverview.AccountEquity;
                    }
                }
                else
                {
                    // BTC equity is added to the BTC totals directly and valued in USD at the BTC
                    // price.
                    if (accountOverview.Asset.Equals("USDT") || accountCoin.Equals(baseCurrency))
                    {
                        totalValueInBtc += accountOverview.AccountEquity;
                        totalValueInBtc24H += accountOverview.AccountEquity;

                        if (accountOverview.Asset.Equals("USDT"))
                            futuresValueUSD += accountOverview.AccountEquity;
                        else if (accountCoin.Equals("BTC") && btcTodayPrice > 0)
                            futuresValueUSD += accountOverview.AccountEquity * btcTodayPrice;
                    }
                }

                // Both "XBT" and "BTC" count as bitcoin when categorising the futures value.
                if (_stableCoins.Contains(accountOverview.Asset))
                    stableCoinsValueUSD += futuresValueUSD;
                else if (accountOverview.Asset.Equals("XBT") || accountOverview.Asset.Equals("BTC"))
                    bitcoinValueUSD += futuresValueUSD;
                else
                    altcoinsValueUSD += futuresValueUSD;

                if (addPos)
                {
                    var pp = new DealInfo();
                    pp.Lots = Convert.ToDouble(accountOverview.AccountEquity);
                    // The "-futures" suffix keeps futures deals apart from spot and funding deals
                    // of the same coin.
                    pp.Symbol = $"{accountOverview.Asset}-futures";
                    pp.Type = 1;
                    pp.Ticket = GetNextTicketId();
                    pp.Profit = Convert.ToDouble(futuresValueUSD);
                    AddDeal(todayStat, _kucoinAccount, pp);
                }
                _hitTheApiLimit = false;
            }
            else
            {
                _hitTheApiLimit = true;
                _log.Error(accountOverviewResponse?.Error?.Message);
                return (false, totalValueInBtc, totalValueInBtc24H, stableCoinsValueUSD, bitcoinValueUSD, altcoinsValueUSD);
            }
            return (true, totalValueInBtc, totalValueInBtc24H, stableCoinsValueUSD, bitcoinValueUSD, altcoinsValueUSD);
        }

        /// <summary>
        /// A deal is dropped when one with an identical symbol (case-sensitive) is already listed,
        /// so the first one recorded wins. Otherwise it is stamped with the account, when known,
        /// and appended.
        /// </summary>
        private void AddDeal(TodayStat todayStat, Account acc, DealInfo pos)
        {
            if (todayStat.Deals.Any(d => d.Symbol.Equals(pos.Symbol)))
                return;

            if (acc != null)
            {
                pos.Account = acc.Id;
                pos.AccountName = acc.Description;
            }
            todayStat.Deals.Add(pos);
        }

        /// <summary>
        /// Maps a futures order type to a role string. A market order flagged as a close order
        /// counts as a pending stop-market; any other market order, and any unlisted type, counts
        /// as RegularTrail.
        /// </summary>
        private string KuCoinFuturesOrder2String(KucoinFuturesOrder p)
        {
            return p.Type switch
            {
                Kucoin.Net.Enums.OrderType.Limit => "PendingLimit",
                Kucoin.Net.Enums.OrderType.Limit_Stop => "PendingLimitStop",
                Kucoin.Net.Enums.OrderType.Stop => "PendingStop",
                Kucoin.Net.Enums.OrderType.Market => p.CloseOrder ? "PendingStopMarket" : "RegularTrail",
                Kucoin.Net.Enums.OrderType.Market_Stop => "PendingStopMarket",
                _ => "RegularTrail",
            };
        }

        /// <summary>
        /// Same mapping as for futures orders, but every market spot order becomes RegularTrail.
        /// </summary>
        private string KuCoinSpotOrder2String(KucoinOrder p)
        {
            return p.Type switch
            {
                Kucoin.Net.Enums.OrderType.Limit => "PendingLimit",
                Kucoin.Net.Enums.OrderType.Limit_Stop => "PendingLimitStop",
                Kucoin.Net.Enums.OrderType.Stop => "PendingStop",
                Kucoin.Net.Enums.OrderType.Market => "RegularTrail",
                Kucoin.Net.Enums.OrderType.Market_Stop => "PendingStopMarket",
                _ => "RegularTrail",
            };
        }

        /// <summary>
        /// Adds the token's spot balance to its Main-account balance, matching the asset name
        /// case-insensitively. A failed section is logged and adds 0, so a partial sum can still be
        /// returned. Null comes only from a missing client, a blank symbol or an exception. Futures
        /// equity is not included.
        /// </summary>
        public async Task<decimal?> GetTokenTotalBalanceAsync(string tokenSymbol)
        {
            if (_kucoinClient == null || string.IsNullOrWhiteSpace(tokenSymbol))
            {
                return null;
            }

            decimal totalBalance = 0;

            try
            {
                // Get Spot account balance
                var spotBalancesResponse = await _kucoinClient.SpotApi.SharedClient.GetBalancesAsync(new GetBalancesRequest { AccountType = SharedAccountType.Spot });
                if (spotBalancesResponse.Success)
                {
                    var spotBalance = spotBalancesResponse.Data.FirstOrDefault(b => b.Asset.Equals(tokenSymbol, StringComparison.OrdinalIgnoreCase));
                    if (spotBalance != null)
                    {
                        totalBalance += spotBalance.Total;
                    }
                }
                else
                {
                    _log?.Error($"GetTokenTotalBalanceAsync Spot: {spotBalancesResponse?.Error?.Message}");
                }

                // Get Main account balance
                var mainAccountsResponse = await _kucoinClient.SpotApi.Account.GetAccountsAsync();

                if (mainAccountsResponse.Success)
                {
                    var mainBalance = mainAccountsResponse.Data
                        .Where(acc => acc.Type == AccountType.Main)
                        .FirstOrDefault(acc => acc.Asset.Equals(tokenSymbol, StringComparison.OrdinalIgnoreCase));

                    if (mainBalance != null)
                    {
                        totalBalance += mainBalance.Total;
                    }
                }
                else
                {
                    _log?.Error($"GetTokenTotalBalanceAsync Funding: {mainAccountsResponse?.Error?.Message}");
                }

                return totalBalance;
            }
            catch (Exception ex)
            {
                _log?.Error($"GetTokenTotalBalanceAsync for {tokenSymbol}: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Returns 1 without a request for stablecoin-to-stablecoin pairs and for identical
        /// currencies; otherwise it returns the cached or fresh spot last price for "base-quote".
        /// Null means no client, blank input, no ticker, or an exception.
        /// </summary>
        public async Task<decimal?> GetTickerPriceAsync(string baseCurrency, string quoteCurrency)
        {
            if (_kucoinClient == null || string.IsNullOrWhiteSpace(baseCurrency) || string.IsNullOrWhiteSpace(quoteCurrency))
            {
                return null;
            }

            try
            {
                // Return 1.0 directly for stablecoin pairs and same-currency pairs

                // Check if both currencies are stablecoins
                if (_stableCoins.Contains(baseCurrency) && _stableCoins.Contains(quoteCurrency))
                {
                    _log?.Debug($"Stablecoin pair detected: {baseCurrency}-{quoteCurrency}, returning price 1.0");
                    return 1.0m;
                }

                // Check if both currencies are the same (e.g., USDT-USDT)
                if (baseCurrency.Equals(quoteCurrency, StringComparison.OrdinalIgnoreCase))
                {
                    _log?.Debug($"Same currency pair detected: {baseCurrency}-{quoteCurrency}, returning price 1.0");
                    return 1.0m;
                }

                // Try Spot API
                var symbolName = $"{baseCurrency}-{quoteCurrency}";
                var ticker = await GetTickerWithCacheAsync(symbolName, TradingMode.Spot, baseCurrency, quoteCurrency);
                
                if (ticker != null)
                {
                    return ticker.Price;
                }

                _log?.Debug($"No KuCoin ticker for {symbolName}");
                return null;
            }
            catch (Exception ex)
            {
                _log?.Error($"GetTickerPriceAsync for {baseCurrency}-{quoteCurrency}: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Returns one entry per requested symbol. Each holds the open price of the first daily
        /// kline from the timestamp to one day later, or null when there is no data or the request
        /// failed. Up to 10 requests run at once, limited by the semaphore.
        /// </summary>
        public async Task<Dictionary<string, decimal?>> FetchHistoricalPricesAsync(HashSet<string> symbols, long timestamp)
        {
            var results = new Dictionary<string, decimal?>();
            if (symbols == null || symbols.Count == 0)
            {
                return results;
            }

            if (_kucoinClient == null)
            {
                _log?.Debug("KuCoin client not available for batch historical price fetch");
                foreach (var symbol in symbols)
                {
                    results[symbol] = null;
                }
                return results;
            }

            try
            {
                const int maxConcurrency = 10;
                using var semaphore = new SemaphoreSlim(maxConcurrency, maxConcurrency);
                
                await Task.WhenAll(symbols.Select(async symbol =>
                {
                    // Waiting happens outside the try, so the finally releases only a slot that
                    // was actually taken.
                    await semaphore.WaitAsync();
                    try
                    {
                        try
                        {
                            // The Unix timestamp is turned into its UTC clock time to bound a
                            // one-day window.
                            var response = await _kucoinClient.SpotApi.ExchangeData.GetKlinesAsync(
                                symbol,
                                Kucoin.Net.Enums.KlineInterval.OneDay,
                                DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime,
                                DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime.AddDays(1));
                            
                            if (response != null && response.Success && response.Data != null && response.Data.Any())
                            {
                                var kline = response.Data.First();
                                // Dictionary is not safe for concurrent writes, and the lambdas
                                // finish on different threads, so each write is locked.
                                lock (results)
                                {
                                    results[symbol] = kline.OpenPrice;
                                }
                                _log?.Debug($"Historical price for {symbol} at timestamp {timestamp}: ${kline.OpenPrice}");
                            }
                            else
                            {
                                lock (results)
                                {
                                    results[symbol] = null;
                                }
                                _log?.Debug($"No kline data found for {symbol} at timestamp {timestamp}");
                            }
                        }
                        catch (Exception ex)
                        {
                            lock (results)
                            {
                                results[symbol] = null;
                            }
                            _log?.Error($"Error fetching historical price from KuCoin for {symbol}: {ex.Message}");
                        }
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }));
                
                // The count includes symbols recorded as null, so it equals the number of
                // requested symbols once every task has finished.
                _log?.Info($"Batch fetched {results.Count} historical prices at timestamp {timestamp}");
            }
            catch (Exception ex)
            {
                _log?.Error($"Error in batch historical price fetch: {ex.Message}");
            }

            return results;
        }

        /// <summary>
        /// Returns the close prices of the klines between the two times, oldest first as the
        /// library returns them. It returns null on missing data, bad input or an exception.
        /// Interval strings are matched in lower case, and unknown values fall back to four hours.
        /// A null interval throws inside the try and also yields null.
        /// </summary>
        public async Task<List<decimal>> FetchHistoricalKlinesAsync(string symbol, string interval, DateTime startTime, DateTime endTime)
        {
            if (string.IsNullOrWhiteSpace(symbol))
            {
                _log?.Error("FetchHistoricalKlinesAsync: symbol is null or empty");
                return null;
            }
            if (_kucoinClient == null)
            {
                _log?.Debug("KuCoin client not available for historical klines fetch");
                return null;
            }

            var parts = symbol.Split('-');
            // A pair of two identical currencies, such as "USDT-USDT", gets a flat series of 100
            // prices of 1 without any request.
            if (parts.Length == 2 && parts[0].Equals(parts[1], StringComparison.OrdinalIgnoreCase))
            {
                return Enumerable.Repeat(1.0m, 100).ToList();
            }

            try
            {
                KlineInterval klineInterval = interval.ToLower() switch
                {
                    "1m" => KlineInterval.OneMinute,
                    "5m" => KlineInterval.FiveMinutes,
                    "15m" => KlineInterval.FifteenMinutes,
                    "30m" => KlineInterval.ThirtyMinutes,
                    "1h" => KlineInterval.OneHour,
                    "4h" => KlineInterval.FourHours,
                    "1d" => KlineInterval.OneDay,
                    "1w" => KlineInterval.OneWeek,
                    _ => KlineInterval.FourHours
                };

                var response = await _kucoinClient.SpotApi.ExchangeData.GetKlinesAsync(
                    symbol,
                    klineInterval,
                    startTime,
                    endTime);

                if (response != null && response.Success && response.Data != null && response.Data.Any())
                {
                    return response.Data.Select(k => k.ClosePrice).ToList();
                }
                
                _log?.Info($"No kline data found for {symbol} in the specified period");
                return null;
            }
            catch (Exception ex)
            {
                _log?.Error($"Error fetching historical klines for {symbol}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Places a reduce-only market order for half the position, rounded to whole contracts with
        /// a minimum of 1. The order side is opposite to the position's sign. Failures are returned
        /// as messages, not thrown.
        /// </summary>
        public async Task<(bool Success, string Message)> ReducePositionTwiceAsync(string symbol, decimal currentQuantity, bool isCrossMargin, int leverage)
        {
            if (_kucoinClient == null)
                return (false, "KuCoin client not initialized");
            
            if (string.IsNullOrWhiteSpace(symbol))
                return (false, "Symbol is required");
            
            if (currentQuantity == 0)
                return (false, "Position quantity is zero");

            try
            {
                var marginMode = isCrossMargin ? FuturesMarginMode.Cross : FuturesMarginMode.Isolated;
                
                // Calculate quantity to reduce (half of current position)
                // Round to nearest integer since KuCoin requires integer quantities
                var halfQuantity = Math.Abs(Math.Round(currentQuantity / 2));
                
                // Ensure minimum quantity of 1
                if (halfQuantity < 1)
                {
                    // A position of 1 contract rounds to a half of 0, so the whole contract is
                    // closed instead.
                    halfQuantity = 1;
                }
                
                // Determine order side to reduce position
                // If position is long (positive), we need to sell (close)
                // If position is short (negative), we need to buy (close)
                var orderSide = currentQuantity > 0 ? OrderSide.Sell : OrderSide.Buy;
                
                // Place market order to reduce position
                var order = await _kucoinClient.FuturesApi.Trading.PlaceOrderAsync(
                    symbol: symbol,
                    side: orderSide,
                    type: Kucoin.Net.Enums.NewOrderType.Market,
                    leverage: leverage,
                    quantity: (int)halfQuantity,
                    price: null,
                    timeInForce: null,
                    postOnly: null,
                    hidden: null,
                    iceberg: null,
                    visibleSize: null,
                    clientOrderId: null,
                    stopPriceType: null,
                    stop: null,
                    stopPrice: null,
                    reduceOnly: true,
                    closeOrder: false,
                    forceHold: null,
                    remark: null,
                    stp: null,
                    marginMode: marginMode,
                    autoDeposit: null,
                    valueQuantity: null,
                    positionSide: null);

                if (order.Success)
                {
                    _log?.Log($"ReducePositionTwice: Order placed successfully. OrderId: {order.Data.Id}");
                    return (true, $"Position reduced by {halfQuantity} contracts. OrderId: {order.Data.Id}");
                }
                else
                {
                    var error = order.Error?.Message ?? "Unknown error";
                    _log?.Log($"ReducePositionTwice: Failed to place order - {error}");
                    return (false, $"Failed to reduce position: {error}");
                }
            }
            catch (Exception ex)
            {
                _log?.Log($"ReducePositionTwice: Exception - {ex.Message}");
                return (false, $"Error reducing position: {ex.Message}");
            }
        }

        /// <summary>
        /// Cancels a futures order by its exchange id, such as the one kept in a position's
        /// Comment. The result is reported as a success flag with a message, and exceptions are
        /// caught.
        /// </summary>
        public async Task<(bool Success, string Message)> CloseLimitOrderAsync(string orderId)
        {
            if (_kucoinClient == null)
                return (false, "KuCoin client not initialized");
            
            if (string.IsNullOrWhiteSpace(orderId))
                return (false, "Order ID is required");

            try
            {
                _log?.Log($"CloseLimitOrder: Cancelling order {orderId}");
                var cancelResponse = await _kucoinClient.FuturesApi.Trading.CancelOrderAsync(orderId);
                
                if (cancelResponse.Success)
                {
                    _log?.Log($"CloseLimitOrder: Order {orderId} cancelled successfully");
                    return (true, $"Order {orderId} cancelled successfully");
                }
                else
                {
                    var error = cancelResponse.Error?.Message ?? "Unknown error";
                    _log?.Log($"CloseLimitOrder: Failed to cancel order - {error}");
                    return (false, $"Failed to cancel order: {error}");
                }
            }
            catch (Exception ex)
            {
                _log?.Log($"CloseLimitOrder: Exception - {ex.Message}");
                return (false, $"Error cancelling order: {ex.Message}");
            }
        }
    }
}
