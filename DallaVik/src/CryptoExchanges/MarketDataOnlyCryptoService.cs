/*
 * Provides a base for exchange services that only read market data. Pricing, history, klines, init
 * and health calls pass straight to the injected market-data provider, while account loaders
 * return completed tasks and order actions report failure. Subclasses supply the provider and the
 * failure text through the constructor, and may override the virtual loaders to fill positions and
 * balances themselves.
 */
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using System.Collections.Concurrent;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Skeleton for market-data-only exchanges: except pricing and candles, every
    /// trading capability is a no-op (<c>IsOnlineActive()</c> always returns true).
    /// Init, pricing, historical prices and klines and the health check
    /// are delegated.
    /// </summary>
    public abstract class MarketDataOnlyCryptoService : ICryptoService
    {
        /// <summary>
        /// Every delegated call goes through this provider; the constructor rejects null, so later
        /// calls need no check.
        /// </summary>
        private readonly IMarketDataProvider _market;
        /// <summary>
        /// Returned as the message of every refused order action; it is stored as given, with no
        /// null check.
        /// </summary>
        private readonly string _accountOpsUnsupported;

        protected MarketDataOnlyCryptoService(
            IMarketDataProvider market,
            string accountOpsUnsupported)
        {
            _market = market ?? throw new ArgumentNullException(nameof(market));
            _accountOpsUnsupported = accountOpsUnsupported;
        }

        public bool Init() => _market.Init();

        public bool IsOnlineActive() => true;

        public Task<(string status, string message)> CheckHealthAsync() =>
            _market.CheckHealthAsync();

        /// <summary>
        /// Virtual so a subclass can fill the dictionary; the base leaves it untouched.
        /// </summary>
        public virtual Task LoadFuturesData(ConcurrentDictionary<long, PositionInfo> positions) => Task.CompletedTask;

        public virtual Task LoadSpotData(ConcurrentDictionary<long, PositionInfo> positions) => Task.CompletedTask;

        public virtual Task LoadBalances(TodayStat stat) => Task.CompletedTask;

        /// <summary>
        /// Not virtual, so a subclass cannot supply balance updates through it; the stat is left as
        /// it was.
        /// </summary>
        public Task UpdateBalances(TodayStat stat) => Task.CompletedTask;

        /// <summary>
        /// Null means no balance is known, which differs from a zero balance.
        /// </summary>
        public virtual Task<decimal?> GetTokenTotalBalanceAsync(string tokenSymbol) =>
            Task.FromResult<decimal?>(null);

        public Task<decimal?> GetTickerPriceAsync(string baseCurrency, string quoteCurrency) =>
            _market.GetTickerPriceAsync(baseCurrency, quoteCurrency);

        public Task<Dictionary<string, decimal?>> FetchHistoricalPricesAsync(
            HashSet<string> symbols, long timestamp) =>
            _market.FetchHistoricalPricesAsync(symbols, timestamp);

        public Task<List<decimal>> FetchHistoricalKlinesAsync(
            string symbol, string interval, DateTime startTime, DateTime endTime) =>
            _market.FetchHistoricalKlinesAsync(symbol, interval, startTime, endTime);

        /// <summary>
        /// Never contacts the exchange; the tuple is always false with the constructor's message.
        /// </summary>
        public Task<(bool Success, string Message)> ReducePositionTwiceAsync(
            string symbol, decimal currentQuantity, bool isCrossMargin, int leverage) =>
            Task.FromResult((false, _accountOpsUnsupported));

        public Task<(bool Success, string Message)> CloseLimitOrderAsync(string orderId) =>
            Task.FromResult((false, _accountOpsUnsupported));
    }
}
