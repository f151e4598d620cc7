using BusinessObjects;
using BusinessObjects.BusinessObjects;
using CryptoExchange.Net.Objects;
using HyperLiquid.Net.Clients;
using HyperLiquid.Net.Enums;
using SymbolType = HyperLiquid.Net.Enums.SymbolType;
using HyperLiquid.Net.Objects.Models;
using System.Collections.Concurrent;
using BusinessLogic;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// The decentralised perpetuals exchange wired into the application, driven
    /// read-only off a public wallet address (<c>XTradeConfig.HyperliquidWalletAddress</c>).
    /// Order placement, position management and balance transfers need a
    /// signing account and are not implemented; open orders and all market data
    /// are queried publicly and never touch or require a private key.
    /// </summary>
    public class HyperliquidService : MarketDataOnlyCryptoService
    {
        /// <summary>
        /// Futures and spot tickets come from separate sequences starting at 100 and 400, so their
        /// tickets stay distinct only while fewer than 300 futures positions and orders are loaded.
        /// </summary>
        private const long FuturesTicketIdStart = 100;
        /// <summary>
        /// LoadBalances also starts its deal tickets here, but those deals go into TodayStat, not
        /// into the position dictionary.
        /// </summary>
        private const long SpotTicketIdStart = 400;

        // Balances at or below this are treated as dust.
        private static readonly decimal MinBalanceThreshold = 0.001m;

        // USD-pegged assets valued at 1 instead of a Hyperliquid mid price
        private static readonly HashSet<string> StableCoins = new(StringComparer.OrdinalIgnoreCase) {
            "USDC", "USDT", "USDH", "USDE", "DAI", "BUSD", "TUSD", "USDD", "FDUSD"
        };

        private readonly HyperliquidMarketDataService _market;
        private readonly IWebLog _log;
        private readonly IMainService _xtrade;
        /// <summary>
        /// A null account is cached too, so a lookup that finds nothing or throws is not retried
        /// for the life of this instance.
        /// </summary>
        private Account _account;        // resolved once per service instance
        private bool _accountLoaded;

        public HyperliquidService(HyperliquidMarketDataService market, IWebLog webLog,
            IMainService mainService)
            : base(market, "Order placement is not supported on the wallet-address (read-only) Hyperliquid provider")
        {
            _market = market ?? throw new ArgumentNullException(nameof(market));
            _log = webLog ?? throw new ArgumentNullException(nameof(webLog));
            _xtrade = mainService ?? throw new ArgumentNullException(nameof(mainService));
        }

        /// <summary>
        /// Read on every call, so a configuration change takes effect without a new instance; a
        /// blank or whitespace-only address counts as none configured.
        /// </summary>
        private static string WalletAddress
        {
            get
            {
                var wallet = XTradeConfig.Self()?.HyperliquidWalletAddress?.Trim();
                return string.IsNullOrEmpty(wallet) ? null : wallet;
            }
        }

        /// <summary>Ready when a wallet address is configured and the client is
        /// initialized; otherwise <c>null</c>.</summary>
        private (HyperLiquidRestClient Client, string Wallet)? Ready()
        {
            // The wallet is checked before Init, so with no address configured the market client
            // is never initialised.
            var wallet = WalletAddress;
            if (wallet is null)
                return null;
            if (!_market.Init())
                return null;

            var client = _market.Client;
            return client is null ? null : (client, wallet);
        }

        /// <summary>Unit-Protocol u-tokens (UBTC, UETH, ...) map onto their canonical symbol;
        /// every other asset is just upper-cased.</summary>
        private static string CanonicalAsset(string asset)
        {
            // Only this fixed list loses its leading "U"; any other asset starting with U, such as
            // USDC, keeps its name.
            var upper = asset.ToUpperInvariant();
            return upper is "UBTC" or "UETH" or "USOL" or "UFART" or "UPUMP" ? upper.Substring(1) : upper;
        }

        /// <summary>The account entity whose description names Hyperliquid; crypto positions
        /// and balances are tracked against it.</summary>
        private Account ResolveAccount()
        {
            if (_accountLoaded)
                return _account;            // already resolved

            // Set before the lookup so that a failing lookup is logged once rather than on every
            // position.
            _accountLoaded = true;
            try
            {
                // The first account whose description contains "Hyperliquid", in any case, is
                // taken; if several match, the rest are ignored.
                _account = _xtrade.GetObjects(EntitiesEnum.Account, false)?
                    .OfType<Account>()
                    .FirstOrDefault(a => a.Description?.Contains("Hyperliquid", StringComparison.OrdinalIgnoreCase) == true);
            }
            catch (Exception ex)
            {
                _log.Error("HyperliquidService: cannot resolve Account entity: " + ex.Message);
            }
            return _account;
        }

        /// <summary>Tag the position with the exchange's reporting account and add it.</summary>
        private void AddPosition(ConcurrentDictionary<long, PositionInfo> positions, PositionInfo pos)
        {
            var account = ResolveAccount();
            if (account is not null)
            {
                pos.Account = account.Id;
                pos.AccountName = account.Description;
            }
            // TryAdd keeps any entry already under that ticket and drops the new one without an
            // error.
            positions.TryAdd(pos.Ticket, pos);
        }

        /// <summary>Tag the deal with the exchange's reporting account and add it (day open stats).</summary>
        private void AddDeal(TodayStat stat, DealInfo deal)
        {
            // Per symbol only the first deal counts, so a second balance mapped to the same
            // canonical symbol (UBTC and BTC both become BTC) is left out of Deals but still added
            // to the USD totals.
            if (stat.Deals.Any(d => string.Equals(d.Symbol, deal.Symbol, StringComparison.OrdinalIgnoreCase)))
                return;              // Keep only the first deal seen per symbol

            var account = ResolveAccount();
            if (account is not null)
            {
                deal.Account = account.Id;
                deal.AccountName = account.Description;
            }
            stat.Deals.Add(deal);
        }

        /// <summary>USD value of an asset: stablecoins are valued at 1,
        /// everything else by its Hyperliquid <c>&lt;coin&gt;/USDC</c> spot mid price.</summary>
        private async Task<decimal?> UsdPriceAsync(string asset) =>
            StableCoins.Contains(asset) ? 1
                                        : await _market.GetTickerPriceAsync(asset, "USDC");

        /// <summary>
        /// Open perpetual positions and resting LIMIT entry orders, as
        /// <see cref="PositionInfo"/> records. There is no count or keep-newest cap —
        /// every position is loaded.
        /// <para>
        /// Uses a dedicated ticket range starting at 100. Perp positions have
        /// <c>Role="RegularTrail"</c>; LIMIT entry orders get
        /// <c>Role="PendingLimit"</c> and <c>Lots</c> set to <c>QuantityRemaining</c>.
        /// </para>
        /// </summary>
        public override async Task LoadFuturesData(ConcurrentDictionary<long, PositionInfo> positions)
        {
            // With no wallet or no client, the method returns without touching the dictionary or
            // logging.
            if (Ready() is not var (client, wallet))
                return;

            TicketSequence tickets = new TicketSequence(FuturesTicketIdStart);
            try
            {
                var accountResult = await client.FuturesApi.Account.GetAccountInfoAsync(wallet);
                if (!accountResult.Success)
                    _log.Error($"Hyperliquid perp account {wallet}: {accountResult.Error?.Message}");
                else
                    foreach (var assetPosition in accountResult.Data.Positions ?? [])
                    {   // API returns all the index-ordered perp positions of the Address on the Hyperliquid exchange
                        var position = assetPosition.Position;
                        // A missing position or a zero quantity is skipped, which also keeps the
                        // CurrentPrice division below from dividing by zero.
                        var quantity = position?.PositionQuantity ?? 0;
                        if (position is null || quantity == 0)
                            continue;

                        // Lots holds the absolute size while Value keeps the sign; for example,
                        // -2.5 gives Lots 2.5, Type Sell and Value -2.5.
                        var qty = Math.Abs(quantity);
                        // Side: positive quantity = long, negative = short
                        PositionInfo pos = new PositionInfo
                        {
                            Lots       = (double)qty,
                            Symbol     = position.Symbol,
                            Type       = quantity > 0 ? (uint)OrderTypeEnum.Buy : (uint)OrderTypeEnum.Sell,
                            Ticket     = tickets.Next(),
                            Profit     = (double)(position.UnrealizedPnl ?? 0),
                            Openprice  = (double)(position.AverageEntryPrice ?? 0),
                            CurrentPrice = (double)((position.PositionValue ?? 0) / qty),
                            Role       = "RegularTrail",
                            Value      = (double)quantity,          // sign-preserved for direction detection
                            IsCrossMargin = position.Leverage?.MarginType != MarginType.Isolated,
                            Leverage      = position.Leverage?.Value ?? 0,
                        };
                        // A failure in the account query is logged, and open orders are still
                        // loaded afterwards.
                        AddPosition(positions, pos);
                    }

                // Resting LIMIT entry orders on perpetuals
                var ordersResult = await client.FuturesApi.Trading.GetOpenOrdersAsync(wallet);
                // Only futures orders are kept here; spot orders come from LoadSpotData.
                if (!ordersResult.Success)
                    _log.Error($"Hyperliquid open orders {wallet}: {ordersResult.Error?.Message}");
                else
                    foreach (var o in ordersResult.Data.Where(o => o.SymbolType == SymbolType.Futures))
                        AddPosition(positions, new PositionInfo
                        {
                            Lots      = (double)o.QuantityRemaining,
                            Symbol    = o.Symbol,
                            Type      = o.OrderSide == OrderSide.Buy ? (uint)OrderTypeEnum.Buy : (uint)OrderTypeEnum.Sell,
                            Ticket    = tickets.Next(),
                            Role      = "PendingLimit",
                            Openprice = (double)o.Price,
                            Comment   = o.OrderId.ToString(),
                        });
            }
            catch (Exception ex)
            {
                // An exception can leave positions partly filled with whatever was added before
                // it.
                _log.Error("Hyperliquid LoadFuturesData: " + ex);
            }
        }

        /// <summary>
        /// LIMIT entry orders on the spot part come from the Hyperliquid
        /// API. There is no count or keep-newest cap — every order is loaded.
        /// <para>
        /// Uses a dedicated ticket range starting at 400. LIMIT entry orders get
        /// <c>Role="SpotLimit"</c>.
        /// </para>
        /// </summary>
        public override async Task LoadSpotData(ConcurrentDictionary<long, PositionInfo> positions)
        {
            // With no wallet or no client, the method returns without touching the dictionary or
            // logging.
            if (Ready() is not var (client, wallet))
                return;

            var tickets = new TicketSequence(SpotTicketIdStart);
            try
            {
                var result = await client.SpotApi.Trading.GetOpenOrdersAsync(wallet);
                if (!result.Success)
                {
                    _log.Error($"Hyperliquid spot open orders {wallet}: {result.Error?.Message}");
                    return;
                }

                // Profit here is the order's notional value; for example, 3 remaining at 2.5 gives
                // 7.5.
                foreach (var o in result.Data.Where(o => o.SymbolType == SymbolType.Spot))
                    AddPosition(positions, new PositionInfo
                    {
                        Lots      = (double)o.QuantityRemaining,
                        Symbol    = o.Symbol,
                        Type      = o.OrderSide == OrderSide.Buy ? (uint)OrderTypeEnum.Buy : (uint)OrderTypeEnum.Sell,
                        Ticket    = tickets.Next(),
                        Role      = "SpotLimit",
                        Openprice = (double)o.Price,
                        Profit    = (double)(o.QuantityRemaining * o.Price),
                        Comment   = o.OrderId.ToString(),
                    });
            }
            catch (Exception ex)
            {
                _log.Error("Hyperliquid LoadSpotData: " + ex);
            }
        }

        /// <summary>
        /// Wallet total across the whole account equity: every spot balance plus the
        /// account value of the perpetuals margin account, valued in USD and reported
        /// in BTC terms. The "today" gain is left at zero.
        /// </summary>
        public override async Task LoadBalances(TodayStat stat)
        {
            if (Ready() is not var (client, wallet))
                return;

            // Every running total is in USD; each is converted to BTC only at the end.
            decimal stableUsd = 0m;    
            decimal bitcoinUsd = 0m;
            decimal altcoinsUsd = 0m;
            // These deal tickets start at 400, the same start value as spot positions, but they
            // live in a different collection.
            TicketSequence tickets = new TicketSequence(SpotTicketIdStart);

            // Stage balances in a local TodayStat so the published stat is replaced only on success
            TodayStat staged = new TodayStat();

            try
            {
                var btcPrice = await _market.GetTickerPriceAsync("BTC", "USDC") ?? 0;
                // Without a BTC price no BTC figures can be formed, so the whole refresh is
                // abandoned.
                if (btcPrice <= 0)
                {
                    _log.Error("Hyperliquid LoadBalances: BTC price unavailable; keeping previous balances");
                    return;
                }

                var balancesResult = await client.SpotApi.Account.GetBalancesAsync(wallet);
                if (!balancesResult.Success)
                {
                    _log.Error($"Hyperliquid spot balances {wallet}: {balancesResult.Error?.Message}");
                    return;
                }
                // Balances at or below 0.001 are skipped entirely: they are neither counted nor
                // listed.
                foreach (var q in balancesResult.Data.Balances.Where(b => b.Total > MinBalanceThreshold))
                {
                    var ticker = CanonicalAsset(q.Asset);
                    // The price is looked up by the raw asset name, so a u-token is priced as
                    // itself, not under its canonical symbol.
                    var price = await UsdPriceAsync(q.Asset);   // Always converted to USDC
                    var usdValue = (price ?? 0) * q.Total;
                    // An asset with no price still gets a deal, with Profit 0, and adds nothing to
                    // any total.
                    if (price is null)
                        _log.Debug($"Hyperliquid: no USDC price for {q.Asset}, valued at 0");
                        
                    // Stablecoins are picked out by canonical symbol and all count in full,
                    // including ones worth nothing.
                    if (StableCoins.Contains(ticker))
                        stableUsd += usdValue;
                    else if (ticker == "BTC")
                        bitcoinUsd += usdValue;
                    else
                        altcoinsUsd += usdValue;                // Price total for all Altcoins

                    AddDeal(staged, new DealInfo
                    {   // Add the balance to the stats
                        Symbol = ticker,                        // Unit-Protocol u-tokens are reported under their canonical symbol
                        Lots   = (double)q.Total,
                        Ticket = tickets.Next(),
                        Type   = 1,
                        Profit = (double)usdValue
                    });
                }

                // A perp-account failure discards the spot balances already staged, so balances
                // are never published half-done.
                var perpResult = await client.FuturesApi.Account.GetAccountInfoAsync(wallet);
                if (perpResult.Success)
                {
                    decimal perpUsdValue = perpResult.Data.MarginSummary?.AccountValue ?? 0m;
                    if (perpUsdValue > MinBalanceThreshold)
                    {
                        // The perp account value is already in USD and is counted as a stablecoin
                        // holding.
                        stableUsd += perpUsdValue;
                        AddDeal(staged, new DealInfo
                        {   // Add the perp balance to the bookkeeping
                            Symbol = "USDC-perp",
                            Lots   = (double)perpUsdValue,
                            Ticket = tickets.Next(),
                            Type   = 1,
                            Profit = (double)perpUsdValue
                        });
                    }
                }
                else
                {
                    _log.Error($"Hyperliquid perp account {wallet}: {perpResult.Error?.Message}; keeping previous balances");
                    return;
                }
                
                // For example, 50,000 USD in total with BTC at 100,000 gives TodayBalanceReal 0.5.
                var usdTotal = stableUsd + bitcoinUsd + altcoinsUsd;
                stat.Deals                       = staged.Deals;
                // btcPrice was already checked to be above zero, so the zero fallbacks here never
                // apply.
                stat.TodayBalanceReal            = btcPrice > 0 ? usdTotal    / btcPrice : 0;
                stat.TodayGainReal               = 0;       // No daily gain is tracked for this exchange
                stat.BalanceStable               = stableUsd;
                // If the total is 0, every percentage is 0 instead of causing a division by zero.
                stat.BalanceStablePercent        = usdTotal > 0 ? stableUsd        / usdTotal * 100 : 0;            
                stat.BalanceBitcoin              = btcPrice > 0 ? bitcoinUsd  / btcPrice : 0;
                stat.BalanceBitcoinPercent       = usdTotal > 0 ? bitcoinUsd  / usdTotal * 100 : 0;
                stat.BalanceAltcoins             = btcPrice > 0 ? altcoinsUsd / btcPrice : 0;
                stat.BalanceAltcoinsPercent      = usdTotal > 0 ? altcoinsUsd / usdTotal * 100 : 0;
            }
            catch (Exception ex)
            {
                _log.Error("Hyperliquid LoadBalances failed; keeping previous balances: " + ex);
            }
        }

        /// <summary>
        /// Account-wide balance of a token: all Hyperliquid spot balances summed
        /// by <see cref="CanonicalAsset"/> (so u-tokens map onto their canonical
        /// symbol, which is the Unit-staked assets), plus, for <c>USDC</c>, the
        /// perpetuals margin account value — both are USD on this exchange.
        /// </summary>
        public override async Task<decimal?> GetTokenTotalBalanceAsync(string tokenSymbol)
        {
            // Null here means the balance is unknown or could not be read, which is different from
            // a real zero.
            if (Ready() is not var (client, wallet) || string.IsNullOrWhiteSpace(tokenSymbol))
                return null;

            var token = tokenSymbol.Trim().ToUpperInvariant();
            try
            {
                decimal total = 0;
                var balancesResult = await client.SpotApi.Account.GetBalancesAsync(wallet);
                if (!balancesResult.Success)
                {
                    _log.Error($"Hyperliquid spot balances {wallet}: {balancesResult.Error?.Message}");
                    return null;
                }
                // Balances are matched either by canonical symbol or by exact name in any case, so
                // asking for "BTC" also sums UBTC, and asking for "UBTC" still finds it.
                total += balancesResult.Data.Balances
                                      .Where(b => CanonicalAsset(b.Asset) == token
                                                  || b.Asset.Equals(token, StringComparison.OrdinalIgnoreCase))
                                      .Sum(b => b.Total);

                // If the perp query fails, the USDC total falls back to spot only, with no error
                // logged.
                if (token == "USDC")
                {
                    var accountResult = await client.FuturesApi.Account.GetAccountInfoAsync(wallet);
                    if (accountResult.Success)
                        total += accountResult.Data.MarginSummary?.AccountValue ?? 0;
                }
                return total;
            }
            catch (Exception ex)
            {
                _log.Error($"Hyperliquid GetTokenTotalBalanceAsync {token}: {ex}");
                return null;
            }
        }
    }
}
