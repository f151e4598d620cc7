/*
 * Supplies spot ticker prices and kline history from one exchange through CryptoExchange.Net
 * shared REST clients, with derived classes providing the clients, the symbol separator and the
 * candidate currency spellings. Each public data call first makes sure the client exists, creating
 * it once under a lock via Init. It then tries each base/quote candidate pair in order until one
 * returns data. Ticker prices are cached per upper-cased pair for 30 seconds, and concurrent
 * requests for the same uncached pair share one in-flight fetch. Historical open prices for many
 * symbols are fetched in parallel, at most eight at a time.
 */
using System.Collections.Concurrent;
using BusinessObjects;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.SharedApis;

namespace DallaVik.CryptoExchanges;

public abstract class SharedApiMarketDataProviderBase : IMarketDataProvider
{
    private const int TickerCacheDurationSeconds = 30;
    private const int MaxConcurrentHistoricalRequests = 8;

    /// <summary>
    /// Being static, a single client with a 30-second timeout exists for all derived providers that
    /// use it.
    /// </summary>
    protected static readonly System.Net.Http.HttpClient SharedHttpClient = new(new System.Net.Http.HttpClientHandler())
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    protected readonly IWebLog Log;

    private readonly ConcurrentDictionary<string, CachedTicker> _tickerCache = new();
    /// <summary>
    /// Holds the running fetch for a pair; only the Lazy stored by GetOrAdd is ever evaluated, and
    /// ExecutionAndPublication starts its task once, so racing callers share one fetch per key.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<CachedTicker?>>> _tickerInFlight = new();
    private readonly System.Threading.Lock _initLock = new();
    /// <summary>
    /// Set only inside the lock after CreateClient returns, so if CreateClient throws, the next
    /// call tries again.
    /// </summary>
    private bool _clientCreated;

    protected SharedApiMarketDataProviderBase(IWebLog webLog)
    {
        Log = webLog ?? throw new ArgumentNullException(nameof(webLog));
    }

    public abstract string Name { get; }

    protected abstract char SymbolSeparator { get; }

    protected abstract bool IsLocallyEnabled { get; }

    protected abstract void CreateClient();

    protected abstract ISpotTickerRestClient? TickerClient { get; }

    protected abstract IKlineRestClient? KlineClient { get; }

    protected abstract (string BaseCurrency, string QuoteCurrency) HealthProbeSymbol { get; }

    protected abstract IEnumerable<string> BuildQuoteCandidates(string quote);

    protected virtual IEnumerable<string> BuildBaseCandidates(string baseCcy)
    {
        yield return baseCcy.ToUpperInvariant();
    }

    /// <summary>
    /// Pairs every base candidate with every quote candidate, base first: bases [X] and quotes
    /// [USDT, USD] yield (X, USDT) then (X, USD). The quotes are materialised once so
    /// BuildQuoteCandidates is not re-enumerated for each base.
    /// </summary>
    private IEnumerable<(string BaseCurrency, string QuoteCurrency)> BuildSymbolCandidates(string baseCcy, string quoteCcy)
    {
        var quotes = BuildQuoteCandidates(quoteCcy).ToList();
        foreach (var baseCandidate in BuildBaseCandidates(baseCcy))
        {
            foreach (var quoteCandidate in quotes)
            {
                yield return (baseCandidate, quoteCandidate);
            }
        }
    }

    /// <summary>
    /// The unlocked check keeps the common path free of locking, and the recheck inside the lock
    /// stops two threads both calling CreateClient. When the provider is not enabled locally, it
    /// returns false and creates nothing.
    /// </summary>
    public bool Init()
    {
        if (_clientCreated)
        {
            return true;
        }

        if (!IsLocallyEnabled)
        {
            return false;
        }

        using (_initLock.EnterScope())
        {
            if (_clientCreated)
            {
                return true;
            }

            CreateClient();
            _clientCreated = true;
            return true;
        }
    }

    public void ClearPriceCache()
    {
        _tickerCache.Clear();
    }

    private bool EnsureClient()
    {
        return _clientCreated || Init();
    }

    /// <summary>
    /// Example: base "btc", quote "usdt" and separator '-' give "BTC-USDT".
    /// </summary>
    protected string NativeSymbol(string baseCcy, string quoteCcy)
    {
        return $"{baseCcy.ToUpperInvariant()}{SymbolSeparator}{quoteCcy.ToUpperInvariant()}";
    }

    private SharedSymbol MakeSymbol(string baseCcy, string quoteCcy)
    {
        return new SharedSymbol(TradingMode.Spot, baseCcy.ToUpperInvariant(), quoteCcy.ToUpperInvariant())
        {
            SymbolName = NativeSymbol(baseCcy, quoteCcy)
        };
    }

    public async Task<(string status, string message)> CheckHealthAsync()
    {
        if (!EnsureClient())
        {
            return ("offline", Name + " client not initialized");
        }

        try
        {
            var (baseCcy, quoteCcy) = HealthProbeSymbol;
            // The health probe uses one fixed symbol and bypasses both the candidate fallback and
            // the ticker cache.
            var result = await TickerClient!.GetSpotTickerAsync(new GetTickerRequest(MakeSymbol(baseCcy, quoteCcy)));

            return result.Success
                ? ("online", string.Empty)
                : ("offline", result.Error?.Message ?? "Unknown error");
        }
        catch (Exception ex)
        {
            return ("offline", ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<decimal?> GetTickerPriceAsync(string? baseCurrency, string? quoteCurrency)
    {
        if (string.IsNullOrWhiteSpace(baseCurrency) || string.IsNullOrWhiteSpace(quoteCurrency))
        {
            return null;
        }

        // Identical currencies, compared case-insensitively, give a price of 1 without a client or
        // a network call.
        if (baseCurrency.Equals(quoteCurrency, StringComparison.OrdinalIgnoreCase))
        {
            return 1.0m;
        }

        if (!EnsureClient())
        {
            return null;
        }

        // The key is case-normalised, so "btc"/"usdt" and "BTC"/"USDT" share one cache entry and
        // one in-flight fetch.
        var cacheKey = baseCurrency.ToUpperInvariant() + "-" + quoteCurrency.ToUpperInvariant();

        // A stale entry is not removed here; it is simply bypassed and overwritten after the next
        // successful fetch.
        if (_tickerCache.TryGetValue(cacheKey, out var cached) &&
            !cached.IsExpired(TickerCacheDurationSeconds))
        {
            return cached.Price;
        }

        var lazy = _tickerInFlight.GetOrAdd(
            cacheKey,
            _ => new Lazy<Task<CachedTicker?>>(
                () => FetchTickerWithFallbackAsync(baseCurrency, quoteCurrency),
                LazyThreadSafetyMode.ExecutionAndPublication));

        try
        {
            var ticker = await lazy.Value;
            // A failed lookup is not cached, so the next call for that pair fetches again.
            if (ticker is null)
            {
                return null;
            }

            _tickerCache[cacheKey] = ticker;
            return ticker.Price;
        }
        finally
        {
            // Each awaiting caller removes the key when done, so the next cache miss starts a
            // fresh fetch instead of reusing a finished task.
            _tickerInFlight.TryRemove(cacheKey, out _);
        }
    }

    private async Task<CachedTicker?> FetchTickerWithFallbackAsync(string baseCurrency, string quoteCurrency)
    {
        // Candidates are tried one at a time, and the first pair that yields a price wins.
        foreach (var (baseCandidate, candidateQuote) in BuildSymbolCandidates(baseCurrency, quoteCurrency))
        {
            var ticker = await FetchTickerAsync(baseCandidate, candidateQuote);
            if (ticker is not null)
            {
                return ticker;
            }
        }

        return null;
    }

    private async Task<CachedTicker?> FetchTickerAsync(string baseCurrency, string quoteCurrency)
    {
        try
        {
            var result = await TickerClient!.GetSpotTickerAsync(
                new GetTickerRequest(MakeSymbol(baseCurrency, quoteCurrency)));

            // A failed call, or a ticker with no last price, counts as a miss so the caller moves
            // on to the next candidate.
            if (!result.Success || result.Data?.LastPrice is null)
            {
                return null;
            }

            return new CachedTicker
            {
                Price = result.Data.LastPrice.Value,
                ChangePercentage = result.Data.ChangePercentage,
                CachedAt = DateTime.UtcNow
            };
        }
        catch (Exception ex)
        {
            // Exceptions are logged and turned into a miss, so one failing candidate does not stop
            // the fallback loop.
            Log.Error($"{Name} ticker {baseCurrency}-{quoteCurrency}: {ex.Message}");
            return null;
        }
    }

    public async Task<List<decimal>?> FetchHistoricalKlinesAsync(string symbol, string interval, DateTime startTime, DateTime endTime)
    {
        if (string.IsNullOrWhiteSpace(symbol))
        {
            return null;
        }

        // The symbol must be "BASE-QUOTE" with exactly one hyphen; anything else returns null.
        var (baseCcy, quoteCcy) = SplitSymbol(symbol);
        if (baseCcy is null || quoteCcy is null)
        {
            return null;
        }

        if (baseCcy.Equals(quoteCcy, StringComparison.OrdinalIgnoreCase))
        {
            // A same-currency pair yields 100 values of 1 without calling the exchange, whatever
            // the interval or time range.
            return Enumerable.Repeat(1.0m, 100).ToList();
        }

        if (!EnsureClient())
        {
            return null;
        }

        // Unrecognised interval strings map to four hours.
        var klineInterval = MapInterval(interval);

        foreach (var (baseCandidate, quoteCandidate) in BuildSymbolCandidates(baseCcy, quoteCcy))
        {
            try
            {
                var result = await KlineClient!.GetKlinesAsync(
                    new GetKlinesRequest(
                        MakeSymbol(baseCandidate, quoteCandidate),
                        klineInterval,
                        startTime: startTime,
                        endTime: endTime));

                if (result.Success && result.Data is not null && result.Data.Any())
                {
                    // Close prices are ordered oldest first by open time, so the result does not
                    // depend on the order the exchange returns.
                    return result.Data
                        .OrderBy(k => k.OpenTime)
                        .Select(k => k.ClosePrice)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{Name} klines {NativeSymbol(baseCandidate, quoteCandidate)}: {ex.Message}");
            }
        }

        return null;
    }

    public async Task<Dictionary<string, decimal?>> FetchHistoricalPricesAsync(HashSet<string> symbols, long timestamp)
    {
        // A concurrent dictionary, because the parallel tasks below write to it at the same time.
        var results = new ConcurrentDictionary<string, decimal?>();

        if (symbols == null || symbols.Count == 0)
        {
            return new Dictionary<string, decimal?>();
        }

        if (!EnsureClient())
        {
            // Even without a client, every requested symbol appears in the result, mapped to null.
            return symbols.ToDictionary(s => s, _ => (decimal?)null);
        }

        // Caps this call at eight concurrent kline requests; each task releases its slot in
        // finally, even when it fails.
        using var semaphore = new SemaphoreSlim(MaxConcurrentHistoricalRequests, MaxConcurrentHistoricalRequests);
        // The timestamp is read as Unix seconds, and the window runs 24 hours from that exact
        // instant, not from the start of its calendar day.
        var dayStart = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
        var dayEnd = dayStart.AddDays(1);

        await Task.WhenAll(symbols.Select(async sym =>
        {
            await semaphore.WaitAsync();
            try
            {
                results[sym] = await FetchOpenPriceAsync(sym, dayStart, dayEnd);
            }
            catch (Exception ex)
            {
                Log.Error($"{Name} historical {sym}: {ex.Message}");
                // A symbol that throws maps to null, so one failure does not fail the whole batch.
                results[sym] = null;
            }
            finally
            {
                semaphore.Release();
            }
        }));

        return new Dictionary<string, decimal?>(results);
    }

    private async Task<decimal?> FetchOpenPriceAsync(string sym, DateTime dayStart, DateTime dayEnd)
    {
        var (symBase, symQuote) = SplitSymbol(sym);
        if (symBase is null || symQuote is null)
        {
            return null;
        }

        // Unlike the kline history path, nothing here catches exceptions per candidate; a throw
        // ends the search for this symbol and lands in the caller's catch.
        foreach (var (candidateBase, candidateQuote) in BuildSymbolCandidates(symBase, symQuote))
        {
            var result = await KlineClient!.GetKlinesAsync(
                new GetKlinesRequest(
                    MakeSymbol(candidateBase, candidateQuote),
                    SharedKlineInterval.OneDay,
                    startTime: dayStart,
                    endTime: dayEnd));

            if (result.Success && result.Data is not null && result.Data.Any())
            {
                // The open price of the earliest candle in the window is the result.
                return result.Data.OrderBy(k => k.OpenTime).First().OpenPrice;
            }
        }

        return null;
    }

    protected static (string? baseCurrency, string? quoteCurrency) SplitSymbol(string symbol)
    {
        // Example: "eth-btc" gives ("ETH", "BTC"), while "ETH" or "A-B-C" give (null, null).
        var parts = symbol.Split('-');
        if (parts.Length != 2)
        {
            return (null, null);
        }

        return (parts[0].ToUpperInvariant(), parts[1].ToUpperInvariant());
    }

    protected static SharedKlineInterval MapInterval(string interval)
    {
        return (interval ?? string.Empty).ToLowerInvariant() switch
        {
            "1m" => SharedKlineInterval.OneMinute,
            "5m" => SharedKlineInterval.FiveMinutes,
            "15m" => SharedKlineInterval.FifteenMinutes,
            "30m" => SharedKlineInterval.ThirtyMinutes,
            "1h" => SharedKlineInterval.OneHour,
            "4h" => SharedKlineInterval.FourHours,
            "1d" => SharedKlineInterval.OneDay,
            "1w" => SharedKlineInterval.OneWeek,
            _ => SharedKlineInterval.FourHours
        };
    }

    private sealed class CachedTicker
    {
        public required decimal Price { get; init; }

        public decimal? ChangePercentage { get; init; }

        public required DateTime CachedAt { get; init; }

        /// <summary>
        /// The comparison is strictly greater, so an entry exactly 30 seconds old still counts as
        /// fresh.
        /// </summary>
        public bool IsExpired(int seconds)
        {
            return (DateTime.UtcNow - CachedAt).TotalSeconds > seconds;
        }
    }
}
