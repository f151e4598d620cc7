// Stand-in stub of Kucoin.Net's futures stream updates, not the real library.
namespace Kucoin.Net.Objects.Models.Futures.Socket;

public class KucoinStreamFuturesTick
{
    public required string Symbol { get; init; }

    public decimal BestBidPrice { get; init; }

    public decimal BestAskPrice { get; init; }
}

public class KucoinStreamFuturesMarkIndexPrice
{
    public required string Symbol { get; init; }

    public decimal MarkPrice { get; init; }

    public decimal IndexPrice { get; init; }
}
