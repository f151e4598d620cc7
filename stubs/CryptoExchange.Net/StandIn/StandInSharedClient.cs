// Stand-in for the exchanges themselves, shared by every exchange client stub; not part of the
// real CryptoExchange.Net. The shared ticker, kline and balance calls of one exchange, answered
// from its section of the stand-in state.
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.SharedApis;

namespace CryptoExchange.Net.StandIn;

public class StandInSharedClient : ISpotTickerRestClient, IKlineRestClient
{
    private readonly string _exchange;
    private readonly string _spotAccount;

    /// <param name="exchange">The exchange's section name in the state file.</param>
    /// <param name="spotAccount">The state's account name that SharedAccountType.Spot means.</param>
    public StandInSharedClient(string exchange, string spotAccount = "spot")
    {
        _exchange = exchange;
        _spotAccount = spotAccount;
    }

    /// <summary>The caller's owner name (API key or wallet) for balances.</summary>
    public string? Owner { get; init; }

    private static string Name(SharedSymbol symbol) => symbol.SymbolName ?? $"{symbol.BaseAsset}-{symbol.QuoteAsset}";

    public Task<WebCallResult<SharedSpotTicker>> GetSpotTickerAsync(GetTickerRequest request, CancellationToken ct = default) =>
        StandInExchange.Answer(_exchange, state =>
        {
            var price = state.Price(Name(request.Symbol));
            return new SharedSpotTicker { Symbol = Name(request.Symbol), LastPrice = price.Last, ChangePercentage = price.ChangePercentage };
        });

    public Task<WebCallResult<SharedKline[]>> GetKlinesAsync(GetKlinesRequest request, CancellationToken ct = default) =>
        StandInExchange.Answer(_exchange, state => state
            .Klines(Name(request.Symbol), TimeSpan.FromSeconds((int)request.Interval), request.StartTime, request.EndTime)
            .Select(c => new SharedKline { OpenTime = c.Time, OpenPrice = c.Open, ClosePrice = c.Close })
            .ToArray());

    /// <summary>Balances of the spot account, the one account type kept, summed per asset.</summary>
    public Task<WebCallResult<SharedBalance[]>> GetBalancesAsync(GetBalancesRequest request, CancellationToken ct = default) =>
        StandInExchange.Answer(_exchange, state => state.BalancesOf(Owner, a => a.Equals(_spotAccount, StringComparison.OrdinalIgnoreCase))
            .Select(b => new SharedBalance { Asset = b.Asset, Total = b.Total })
            .ToArray());
}
