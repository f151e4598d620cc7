// Stand-in stub of CryptoExchange.Net's shared exchange API models and clients, not the real library.
using CryptoExchange.Net.Objects;

namespace CryptoExchange.Net.SharedApis;

public class SharedSpotTicker
{
    public required string Symbol { get; init; }

    public decimal? LastPrice { get; init; }

    /// <summary>Percent change over the last 24 hours.</summary>
    public decimal? ChangePercentage { get; init; }
}

public class SharedKline
{
    public DateTime OpenTime { get; init; }

    public decimal OpenPrice { get; init; }

    public decimal ClosePrice { get; init; }
}

public class SharedBalance
{
    public required string Asset { get; init; }

    public decimal Total { get; init; }
}

public interface ISpotTickerRestClient
{
    Task<WebCallResult<SharedSpotTicker>> GetSpotTickerAsync(GetTickerRequest request, CancellationToken ct = default);
}

public interface IKlineRestClient
{
    Task<WebCallResult<SharedKline[]>> GetKlinesAsync(GetKlinesRequest request, CancellationToken ct = default);
}
