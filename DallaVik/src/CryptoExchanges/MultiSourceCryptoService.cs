/*
 * Sends each crypto query to every source whose Init succeeds and gathers the answers into a
 * dictionary keyed by source name. AskAll works out the enabled set again on every call and
 * queries those sources concurrently. A source that throws is logged and kept as a default entry,
 * so one failing exchange doesn't fail the whole request. Typed queries only choose the delegate
 * that each source runs.
 */
using System.Collections.Concurrent;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Serilog;

namespace DallaVik.CryptoExchanges;

/// <summary>
/// Asks every enabled crypto source at once and answers per source name. A source is enabled
/// when it initialises; one that fails a call is logged and answers null.
/// </summary>
public class MultiSourceCryptoService : IMultiSourceCryptoService
{
    private static readonly ILogger log = Log.ForContext<MultiSourceCryptoService>();
    private readonly Dictionary<string, ICryptoService> sources;

    public MultiSourceCryptoService(KuCoinService kuCoin, HyperliquidService hyperliquid, CoinbaseService coinbase, GateioService gateio)
    {
        sources = new Dictionary<string, ICryptoService>
        {
            ["Coinbase"] = coinbase,
            ["Gateio"] = gateio,
            ["Hyperliquid"] = hyperliquid,
            ["KuCoin"] = kuCoin
        };
    }

    /// <summary>
    /// Init is called on every read. A source whose Init returns false is left out of the results
    /// entirely, whereas a source that fails a call still appears, with a default value.
    /// </summary>
    public IReadOnlyList<string> EnabledProviderNames => sources.Where(s => s.Value.Init()).Select(s => s.Key).ToList();

    /// <summary>Every source runs in this process, so each one's allocation is "local".</summary>
    public async Task<Dictionary<string, (string? Status, string Alloc)>> CheckHealthAsync() =>
        (await AskAll(async s => (await s.CheckHealthAsync()).status))
            .ToDictionary(r => r.Key, r => (r.Value, "local"));

    public Task<Dictionary<string, decimal?>> GetTickerPricesAsync(string baseCurrency, string quoteCurrency) =>
        AskAll(s => s.GetTickerPriceAsync(baseCurrency, quoteCurrency));

    public Task<Dictionary<string, List<decimal>>> FetchHistoricalKlinesAsync(string symbol, string interval, DateTime startTime, DateTime endTime) =>
        AskAll(s => s.FetchHistoricalKlinesAsync(symbol, interval, startTime, endTime));

    public Task<Dictionary<string, Dictionary<string, decimal?>>> FetchHistoricalPricesAsync(HashSet<string> symbols, long timestamp) =>
        AskAll(s => s.FetchHistoricalPricesAsync(symbols, timestamp));

    public Task<Dictionary<string, decimal?>> GetTokenTotalBalancesAsync(string tokenSymbol) =>
        AskAll(s => s.GetTokenTotalBalanceAsync(tokenSymbol));

    public Task<Dictionary<string, TodayStat>> LoadBalancesAsync() => AskAll(async s =>
    {
        var stat = new TodayStat();
        await s.LoadBalances(stat);
        return stat;
    });

    public Task<Dictionary<string, IReadOnlyList<PositionInfo>>> LoadPositionsAsync() => AskAll(async s =>
    {
        // Futures and then spot data fill one dictionary keyed by ticket. The result is sorted by
        // Ticket so its order does not depend on which write finished first.
        var positions = new ConcurrentDictionary<long, PositionInfo>();
        await s.LoadFuturesData(positions);
        await s.LoadSpotData(positions);
        return (IReadOnlyList<PositionInfo>)positions.Values.OrderBy(p => p.Ticket).ToList();
    });

    private async Task<Dictionary<string, T>> AskAll<T>(Func<ICryptoService, Task<T>> ask)
    {
        // The names are read once, so the sources asked and the keys zipped below are the same
        // list.
        var names = EnabledProviderNames;
        var answers = await Task.WhenAll(names.Select(async name =>
        {
            try { return await ask(sources[name]); }
            catch (Exception ex)
            {
                log.Error(ex, "Crypto source {Source} failed: {Message}", name, ex.Message);
                // Default is null for reference and nullable results. For example, a failed price
                // query gives null for that source.
                return default;
            }
        }));
        // Task.WhenAll keeps the input order, so Zip pairs each name with its own answer. For
        // example, with Coinbase and KuCoin enabled and KuCoin throwing, the result is {Coinbase:
        // price, KuCoin: null}.
        return names.Zip(answers).ToDictionary(a => a.First, a => a.Second);
    }
}
