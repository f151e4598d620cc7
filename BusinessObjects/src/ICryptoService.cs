/*
 * Contract for an exchange account client. It covers initialization and health checks, loading
 * futures and spot positions into a shared long-keyed dictionary, and filling balance statistics.
 * It also provides price and kline history lookups and two order actions that return a success
 * flag with a message.
 */
using BusinessObjects.BusinessObjects;
using System.Collections.Concurrent;

namespace BusinessObjects;

public interface ICryptoService
{
	bool Init();
	bool IsOnlineActive();
	Task<(string status, string message)> CheckHealthAsync();
	Task LoadFuturesData(ConcurrentDictionary<long, PositionInfo> positions);
	Task LoadSpotData(ConcurrentDictionary<long, PositionInfo> positions);
	Task LoadBalances(TodayStat stat);
	Task UpdateBalances(TodayStat stat);
	Task<decimal?> GetTokenTotalBalanceAsync(string tokenSymbol);
	Task<decimal?> GetTickerPriceAsync(string baseCurrency, string quoteCurrency);
	/// <summary>
	/// Prices are nullable per symbol, so a symbol without a price at that timestamp can still
	/// appear.
	/// </summary>
	Task<Dictionary<string, decimal?>> FetchHistoricalPricesAsync(HashSet<string> symbols, long timestamp);
	Task<List<decimal>> FetchHistoricalKlinesAsync(string symbol, string interval, DateTime startTime, DateTime endTime);
	Task<(bool Success, string Message)> ReducePositionTwiceAsync(string symbol, decimal currentQuantity, bool isCrossMargin, int leverage);
	Task<(bool Success, string Message)> CloseLimitOrderAsync(string orderId);
}
