using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessObjects
{
    /// <summary>
    /// Interface for market data providers (Binance, Yahoo, etc.)
    /// </summary>
    public interface IMarketDataProvider
    {
        /// <summary>
        /// Provider name (e.g., "Binance", "Yahoo")
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Initialize the provider (connect to API, validate credentials, etc.)
        /// </summary>
        bool Init();

        /// <summary>
        /// Check provider health/status
        /// </summary>
        Task<(string status, string message)> CheckHealthAsync();

        /// <summary>
        /// Get latest price for a trading pair
        /// </summary>
        /// <param name="baseCurrency">Base currency (e.g., "BTC", "AAPL")</param>
        /// <param name="quoteCurrency">Quote currency (e.g., "USDT", "USD")</param>
        Task<decimal?> GetTickerPriceAsync(string baseCurrency, string quoteCurrency);

        /// <summary>
        /// Fetch historical klines/candlesticks for a trading pair
        /// </summary>
        /// <param name="symbol">Trading pair name from broker (e.g., "BTCUSDT")</param>
        /// <param name="interval">Timeframe interval from symbol history config (e.g., "M1", "H1", "D1")</param>
        /// <param name="startTime">Start of the time range (UTC)</param>
        /// <param name="endTime">End of the time range (UTC)</param>
        Task<List<decimal>> FetchHistoricalKlinesAsync(string symbol, string interval, DateTime startTime, DateTime endTime);

        /// <summary>
        /// Fetch historical prices for multiple symbols at a specific timestamp using batch API calls
        /// </summary>
        /// <param name="symbols">Set of symbols in format "BTC/USDT"</param>
        /// <param name="timestamp">Unix timestamp in milliseconds</param>
        /// <returns>Dictionary mapping symbol to price (or null if not found)</returns>
        Task<Dictionary<string, decimal?>> FetchHistoricalPricesAsync(HashSet<string> symbols, long timestamp);

        /// <summary>
        /// Clear the in-memory price cache.
        /// Should be called before processing tasks to ensure fresh data.
        /// Default implementation is a no-op for providers without caching.
        /// </summary>
        void ClearPriceCache() { }
    }
}
